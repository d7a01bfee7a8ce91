/*
 * Builds a WPF TreeView from an object by serializing it to JSON and turning each property into a
 * node. Labels can be renamed through a delegate, and all nodes can be set to expand.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;

namespace Reliance.NET.UI
{
    public class JsonToTreeViewer<T>
    {
        public delegate string CustomizeName(string name);

        public bool ExpandAll { get; set; }

        public CustomizeName PreHeaderName { get; set; }

        public TreeView Generate(T obj)
        {
            // The JSON must be an object, so a T that serializes to an array or a plain value
            // makes JObject.Parse throw.
            JObject root = JObject.Parse(JsonConvert.SerializeObject(obj));
            var tv = new TreeView();
            foreach (JProperty property in root.Properties())
            {
                tv.Items.Add(MakeItem(property));
            }
            return tv;
        }

        private TreeViewItem MakeItem(JProperty property)
        {
            string headerName = PreHeaderName?.Invoke(property.Name) ?? property.Name;
            var tvi = new TreeViewItem
            {
                Header = headerName,
                IsExpanded = ExpandAll
            };
            // Property tokens recurse, objects get a numbered node, and any other token becomes a
            // leaf labelled with its string value. A renaming delegate that returns null leaves
            // the raw text.
            foreach (var token in property.Values())
            {
                if (token.Type == JTokenType.Property)
                {
                    tvi.Items.Add(MakeItem(token as JProperty));
                }
                else if (token is JObject element)
                {
                    // An object in a list gets a node of its own, numbered by its position.
                    var item = new TreeViewItem { Header = $"[{tvi.Items.Count}]", IsExpanded = ExpandAll };
                    foreach (var child in element.Properties())
                        item.Items.Add(MakeItem(child));
                    // The number is the parent's child count before this add, so an earlier leaf
                    // in the same list shifts it. With a leaf followed by an object, the object is
                    // labelled [1].
                    tvi.Items.Add(item);
                }
                else
                {
                    // PreHeaderName is applied to leaf values as well as to property names.
                    headerName = PreHeaderName?.Invoke(token.Value<string>()) ?? token.Value<string>();
                    tvi.Items.Add(new TreeViewItem
                    {
                        Header = headerName,
                        IsExpanded = ExpandAll
                    });
                }
            }
            return tvi;
        }
    }
}
