/*
 * Keeps WPF BindingExpression objects, each paired with a message, in a list the caller supplies,
 * then fills in the UI element each binding targets. Add must run before Update, because Update
 * only reads entries that are already in the list.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace VelraTix
{
   public class ObjectInfo
    {
        public string message;
        public object obj;
        /// <summary>
        /// Stays null until Update runs, and stays null if the binding's target is not a
        /// FrameworkElement.
        /// </summary>
        public FrameworkElement Target;
        public string Path;
        public ObjectInfo(string message, object obj)
        {
            this.message = message;
            this.obj = obj;
        }

        public override string ToString()
        {
            return message;
        }


        /// <summary>
        /// Only BindingExpression objects are stored, and anything else is just traced. The return
        /// value is always an empty string. A null obj goes to the else branch and throws at
        /// GetType.
        /// </summary>
        public static string Add(string message, object obj, List<ObjectInfo> instances)
        {
            if (obj is BindingExpression)
            {
                System.Diagnostics.Trace.WriteLine("saving BindingExpression");
                ObjectInfo info = new ObjectInfo(message, obj);
                instances.Add(info);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("skipped " + obj.GetType().FullName);
            }
            return "";
        }

        /// <summary>
        /// Changes the entries in place and returns the same list instance.
        /// </summary>
        public static List<ObjectInfo> Update(List<ObjectInfo> infos)
        {
            foreach (ObjectInfo obj in infos)
            {
                BindingExpression e = obj.obj as BindingExpression;
                // The as cast yields null for an entry whose obj is not a BindingExpression, and
                // ?. then sets Target to null.
                obj.Target = e?.Target as FrameworkElement;
            }
            return infos;
        }

    }
}
