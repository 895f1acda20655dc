/*
 * Holds a header and its item strings, both localized by WearTypeHelper.Localize.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ToolWear.Models.Entities
{
    public class Section
    {
        public string Header { get; set; }

        public List<string> Items { get; set; }
    }
}
