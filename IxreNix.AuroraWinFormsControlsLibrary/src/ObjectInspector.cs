/*
 * Builds a plain-text report on an object's runtime type using reflection. The report lists the
 * type and assembly names, then each property and field with its current value, then method
 * signatures. Members come from GetProperties, GetFields and GetMethods with public, non-public,
 * instance and static binding flags. A null argument returns a fixed message, and each section
 * prints None when reflection finds nothing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IxreNix.AuroraWinFormsControlsLibrary
{
    public static class ObjectInspector
    {
        public static string InspectObject(object obj)
        {
            if (obj == null)
            {
                return "Object is null.";
            }

            Type type = obj.GetType();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Type: " + type.FullName);
            sb.AppendLine("Assembly: " + type.Assembly.FullName);
            sb.AppendLine();

            sb.AppendLine("Properties:");
            // Static properties are read through the same GetValue call; for them the obj argument
            // is ignored.
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            if (properties.Any())
            {
                foreach (var property in properties)
                {
                    // Indexed properties throw on GetValue without index arguments, and getters
                    // can throw too; the catch turns either case into a placeholder line.
                    try
                    {
                        var value = property.GetValue(obj);
                        // The value is formatted through string interpolation, so it prints its
                        // ToString text, and a null value prints as empty.
                        sb.AppendLine($"  {property.Name} ({property.PropertyType.Name}): {value}");
                    }
                    catch
                    {
                        sb.AppendLine($"  {property.Name} ({property.PropertyType.Name}): [Cannot retrieve value]");
                    }
                }
            }
            else
            {
                sb.AppendLine("  None");
            }
            sb.AppendLine();

            sb.AppendLine("Fields:");
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            if (fields.Any())
            {
                foreach (var field in fields)
                {
                    try
                    {
                        var value = field.GetValue(obj);
                        sb.AppendLine($"  {field.Name} ({field.FieldType.Name}): {value}");
                    }
                    catch
                    {
                        sb.AppendLine($"  {field.Name} ({field.FieldType.Name}): [Cannot retrieve value]");
                    }
                }
            }
            else
            {
                sb.AppendLine("  None");
            }
            sb.AppendLine();

            sb.AppendLine("Methods:");
            // Methods are listed as signatures only and are never invoked; property accessors
            // appear here as get_ and set_ methods.
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            if (methods.Any())
            {
                foreach (var method in methods)
                {
                    var parameters = string.Join(", ", method.GetParameters().Select(p => $"{p.ParameterType.Name} {p.Name}"));
                    sb.AppendLine($"  {method.Name}({parameters}): {method.ReturnType.Name}");
                }
            }
            else
            {
                sb.AppendLine("  None");
            }

            return sb.ToString();
        }
    }
}
