/*
 * An attribute attaches help text to action methods and may be applied several times to one
 * method. Each instance has a category and, optionally, a key and an action id. Get chooses one
 * attribute for a given key and id. An attribute with neither a key nor an id serves as the
 * method's single default.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace PelreLia.App.Actions {
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class HelpTextAttribute : Attribute {
        public HelpTextAttribute(Category category,String text) :
            this(category,Keys.None,text) {
        }

        public HelpTextAttribute(Category category,Keys key,String text) :
            this(category, key, null, text) { }

        public HelpTextAttribute(Category category,String actionId,String text) :
            this(category, Keys.None, actionId, text) { }

        /// <summary>
        /// The shorter constructors all chain here. Keys.None and a null action id mean "not set",
        /// and Get treats them as wildcards.
        /// </summary>
        public HelpTextAttribute(Category category,Keys key,String actionId,String text) {
            Category = category;
            Key = key;
            Text = text;
            ActionId = actionId;
        }

        public Category Category { get; }

        public Keys Key { get; }

        public String Text { get; }

        /// <summary>
        /// This is the only settable property, so it can be given as a named argument where the
        /// attribute is applied.
        /// </summary>
        public String Hint { get; set; }

        public String ActionId { get; }

        public override String ToString() => Text;
        public static HelpTextAttribute Get(Type type,MethodInfo method,Keys actionKey,String actionId) {
            HelpTextAttribute result = null;
            // Attributes are checked in reflection order, and the first key or id match returns at
            // once. A match can therefore return before a duplicate default is ever seen.
            foreach(HelpTextAttribute attr in method.GetCustomAttributes(typeof(HelpTextAttribute),false)) {
                // With actionKey Keys.None, a default attribute (no key, no id) already matches
                // here and is returned immediately.
                if(attr.Key == actionKey) {
                    if(attr.ActionId == null || attr.ActionId == actionId) {
                        return attr;
                    }
                }

                if((attr.Key == Keys.None) && (attr.ActionId != null)
                    && (attr.ActionId == actionId)) {
                    return attr;
                }

                // The default is remembered but not returned, so a later, more specific match can
                // still win.
                if((attr.Key == Keys.None) && (attr.ActionId == null)) {
                    if(result != null) {
                        // Two defaults would make the fallback ambiguous, so that case throws
                        // rather than picking one.
                        throw new ArgumentException(
                            "Found multiple default HelpText attributes on " + type.Name + "::"
                            + method.Name);
                    }

                    result = attr;
                }
            }

            // The result is null when nothing matched and there is no default.
            return result;
        }
    }
}
