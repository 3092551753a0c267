using System;
using System.Reflection;

namespace CommonTool.ViewModel.AutoConfig
{
    /// <summary>
    /// Used to unify Field and Property as same member info data type
    /// </summary>
    public class MemberWrapper
    {
        /// <summary>
        /// Exactly one of Field or Property is set; the other stays null.
        /// </summary>
        public MemberWrapper(FieldInfo f) { Field = f; }
        public MemberWrapper(PropertyInfo p) { Property = p; }

        /// <summary>
        /// Field information, could be null if not field
        /// </summary>
        public FieldInfo Field { get; private set; }

        /// <summary>
        /// Property information, could be null if not property
        /// </summary>
        public PropertyInfo Property { get; private set; }

        /// <summary>
        /// Type of this field / property
        /// </summary>
        public Type Type
        {
            get
            {
                // Every member falls back to Property when Field is null, so a wrapper must hold
                // one or the other.
                if (Field != null)
                {
                    return Field.FieldType;
                }
                else
                {
                    return Property.PropertyType;
                }
            }
        }

        /// <summary>
        /// Name of this field / property
        /// </summary>
        public string Name
        {
            get
            {
                if (Field != null)
                {
                    return Field.Name;
                }
                else
                {
                    return Property.Name;
                }
            }
        }

        /// <summary>
        /// Get value of this field / property
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public object GetValue(object obj)
        {
            if (Field != null)
            {
                return Field.GetValue(obj);
            }
            else
            {
                return Property.GetValue(obj);
            }
        }

        /// <summary>
        /// Set value to this field / property
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public void SetValue(object obj, object value)
        {
            if (Field != null)
            {
                Field.SetValue(obj, value);
            }
            else
            {
                Property.SetValue(obj, value);
            }
        }
    }
}
