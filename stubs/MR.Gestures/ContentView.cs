// Stand-in for MR.Gestures' ContentView (the gesture-aware content view; the real one is fed
// touches by its platform renderers). Here the host raises each gesture through the On... methods.
using System.Windows.Input;

namespace MR.Gestures
{
    /// <summary>A content view that runs bound commands when the host reports a gesture on it.</summary>
    public class ContentView : Xamarin.Forms.ContentView
    {
        /// <summary>Bindable property of <see cref="PanningCommand"/>.</summary>
        public static readonly Xamarin.Forms.BindableProperty PanningCommandProperty = Create(nameof(PanningCommand));
        /// <summary>Bindable property of <see cref="PinchingCommand"/>.</summary>
        public static readonly Xamarin.Forms.BindableProperty PinchingCommandProperty = Create(nameof(PinchingCommand));
        /// <summary>Bindable property of <see cref="DownCommand"/>.</summary>
        public static readonly Xamarin.Forms.BindableProperty DownCommandProperty = Create(nameof(DownCommand));
        /// <summary>Bindable property of <see cref="DoubleTappedCommand"/>.</summary>
        public static readonly Xamarin.Forms.BindableProperty DoubleTappedCommandProperty = Create(nameof(DoubleTappedCommand));

        /// <summary>Run with a <see cref="PanEventArgs"/> while fingers move.</summary>
        public ICommand PanningCommand { get => (ICommand)GetValue(PanningCommandProperty); set => SetValue(PanningCommandProperty, value); }
        /// <summary>Run with a <see cref="PinchEventArgs"/> while two fingers pinch.</summary>
        public ICommand PinchingCommand { get => (ICommand)GetValue(PinchingCommandProperty); set => SetValue(PinchingCommandProperty, value); }
        /// <summary>Run with a <see cref="DownUpEventArgs"/> when a finger goes down.</summary>
        public ICommand DownCommand { get => (ICommand)GetValue(DownCommandProperty); set => SetValue(DownCommandProperty, value); }
        /// <summary>Run with a <see cref="TapEventArgs"/> on a double tap.</summary>
        public ICommand DoubleTappedCommand { get => (ICommand)GetValue(DoubleTappedCommandProperty); set => SetValue(DoubleTappedCommandProperty, value); }

        /// <summary>Reports a pan step.</summary>
        public void OnPanning(PanEventArgs e) => Run(PanningCommand, e);
        /// <summary>Reports a pinch step.</summary>
        public void OnPinching(PinchEventArgs e) => Run(PinchingCommand, e);
        /// <summary>Reports a finger down.</summary>
        public void OnDown(DownUpEventArgs e) => Run(DownCommand, e);
        /// <summary>Reports a double tap.</summary>
        public void OnDoubleTapped(TapEventArgs e) => Run(DoubleTappedCommand, e);

        static Xamarin.Forms.BindableProperty Create(string name) =>
            Xamarin.Forms.BindableProperty.Create(name, typeof(ICommand), typeof(ContentView));

        static void Run(ICommand command, GestureEventArgs e)
        {
            if (command != null && command.CanExecute(e))
            {
                e.Handled = true; // handled unless the command clears it
                command.Execute(e);
            }
        }
    }
}
