/*
 * Maps enum members to display strings and back, using attributes read by reflection from each
 * member's field. GetFirstAttribute is the shared lookup: it finds the field whose name equals the
 * value's ToString and returns its first attribute of the requested type. The Name, Caption and
 * Class helpers each fall back in their own way when no attribute is found. EnumValueByName works
 * the other way, scanning every member of an enum for one whose primary or secondary name matches
 * a string without regard to case. ImporterException carries the not-found failure from that
 * reverse lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Name = SDKImporter.Common.NameAttribute;
using Caption = SDKImporter.Common.CaptionAttribute;

namespace SDKImporter.Common
{
    public static class EnumUtils
    {
        public static IEnumerable<T> GetValues<T>()
        {
            // T must be an enum type, since Enum.GetValues throws ArgumentException for anything
            // else; the values come back ordered by their underlying numbers.
            return (T[])Enum.GetValues(typeof(T));
        }

        public static IEnumerable<T> GetAttributes<T>(Enum e)
        {
            return e.GetType().GetField(e.ToString())
                                    .GetCustomAttributes(typeof(T), false)
                                    .Cast<T>();
        }

        public static bool GetFirstAttribute<T>(Enum e, out T attribute)
        {
            // Finding the field by ToString works only for a value that equals one declared
            // member; for an undefined number or a combination of flags there is no such field,
            // GetField returns null and the chained call throws NullReferenceException.
            var attributes = e.GetType().GetField(e.ToString())
                                    .GetCustomAttributes(typeof(T), false);
            if(attributes.Count() > 0)
            {
                // When a member carries several attributes of type T, only the first is used.
                attribute = (T)attributes[0];
                return true;
            }
            else
            {
                attribute = default(T);
                return false;
            }
        }

        public static string Name(this Enum e)
        {
            return NameAttribute.GetName(e);
        }

        public static string Caption(this Enum e)
        {
            return CaptionAttribute.GetCaption(e);
        }
    }

    class NameAttribute : Attribute
    {
        public string Name { get; set; }
        public string Name2 { get; set; }

        public NameAttribute(string name)
        {
            Name = name;
            Name2 = null;
        }

        public NameAttribute(string name, string name2)
        {
            Name = name;
            Name2 = name2;
        }

        public static string GetName(Enum e)
        {
            NameAttribute attribute;
            if (!EnumUtils.GetFirstAttribute(e, out attribute))
            {
                return e.ToString();
            }
            else
            {
                return attribute.Name;
            }            
        }

        public static string GetName2(Enum e)
        {
            NameAttribute attribute;
            if (!EnumUtils.GetFirstAttribute(e, out attribute))
            {
                // Without a NameAttribute both name lookups return the member identifier, so a
                // search by that identifier still matches; after the one-argument constructor,
                // Name2 is null.
                return e.ToString();
            }
            else
            {
                return attribute.Name2;
            }
        }

        public static bool NameInEnumValueNames(string name, Enum e)
        {
            return Utils.SameText(name, GetName(e)) || Utils.SameText(name, GetName2(e));
        }

        public static T EnumValueByName<T>(string name, T defaultValue, string exceptionTextIfNotFound)
        {
            foreach (var value in Enum.GetValues(typeof(T)))
            {
                // The first member in numeric order whose names match wins, so two members sharing
                // a name resolve to the lower value; for example, "abc" matches a member marked
                // [Name("ABC")].
                if (NameInEnumValueNames(name, (Enum)value))
                {
                    return (T)value;
                }
            }

            if (exceptionTextIfNotFound != null)
            {
                throw new ImporterException(exceptionTextIfNotFound + " : " + name);
            }

            return defaultValue;
        }
    }

    class CaptionAttribute : Attribute
    {
        public string Caption { get; set; }

        public CaptionAttribute(string caption)
        {
            Caption = caption;
        }

        public static string GetCaption(Enum e)
        {
            CaptionAttribute attribute;
            if (!EnumUtils.GetFirstAttribute(e, out attribute))
            {
                return e.ToString();
            }

            return attribute.Caption;
        }
    }

    class ClassAttribute : Attribute
    {
        public Type Class { get; set; }

        public ClassAttribute(Type c)
        {
            Class = c;
        }

        public static Type GetClass(Enum e)
        {
            ClassAttribute attribute;
            if (!EnumUtils.GetFirstAttribute(e, out attribute))
            {
                return null;
            }

            return attribute.Class;
        }
    }

    class ImporterException : Exception
    {
        public ImporterException(string message) : base(message)
        { }
    }
}
