using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace CALRIBEX.LANVARO.Template
{
    public static class TemplateParser
    {
        private static readonly Regex placeholder = new Regex(@"\{([A-Za-z_][\w.]*)(:[^}]*)?\}");

        /// <summary>
        /// Replaces each {Path} or {Path:format} with that property path's value on instance,
        /// formatted; a placeholder that names no property stays as it is.
        /// </summary>
        public static string Parse(string text, object instance)
        {
            return placeholder.Replace(text, match =>
            {
                Type type = instance?.GetType();
                object value = instance;
                foreach (string name in match.Groups[1].Value.Split('.'))
                {
                    PropertyInfo property = type?.GetProperty(name);
                    if (property == null)
                    {
                        return match.Value;
                    }
                    value = value == null ? null : property.GetValue(value);
                    type = value == null ? property.PropertyType : value.GetType();
                }
                return string.Format("{0" + match.Groups[2].Value + "}", value);
            });
        }
    }
}
