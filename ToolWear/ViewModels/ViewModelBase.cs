using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using System.Runtime.CompilerServices;

namespace ToolWear.ViewModels
{
    public class ViewModelBase : ObservableRecipient
    {
        /// <summary>
        /// Raises PropertyChanged for the named property, with no broadcast.
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Broadcast messages by type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyName"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public void RaisePropertyChanged<T>(string propertyName, T oldValue = default(T), T newValue = default(T), bool broadcast = false)
        {
            OnPropertyChanged(propertyName);
            if(broadcast)
            {
                Broadcast<T>(oldValue, newValue, propertyName);
            }
        }
    }
}
