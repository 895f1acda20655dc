/*
 * A Xamarin.Forms Button subclass that adds no behavior of its own.
 */
using Xamarin.Forms;

namespace ToolWear
{
   public class InfoButton : Button
    {
        public InfoButton()
        {
        }
    }
}
