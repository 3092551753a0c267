using System;
using System.Windows;
using System.Windows.Media;

namespace CommonTool.ViewModel.AutoConfig
{
    /// <summary>
    /// A single parameter view model
    /// </summary>
    public class ParamViewModel : ViewModelBase
    {
        /// <summary>
        /// Targeted member to binding
        /// </summary>
        private readonly MemberWrapper member;

        /// <summary>
        /// Name of this member
        /// </summary>
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }
        private string name;

        /// <summary>
        /// Name which suits for UI binding (underscore causes UI behavior bug)
        /// </summary>
        public string UiBindingName => Name.Replace("_", "__");

        /// <summary>
        /// Value for UI binding
        /// </summary>
        public string Value
        {
            get => value;
            set
            {
                // The event fires on every set, even when the value is unchanged.
                SetProperty(ref this.value, value);
                UpdateValueEvent?.Invoke(this);
            }
        }
        private string value;

        /// <summary>
        /// Description of this member
        /// </summary>
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }
        private string description;

        /// <summary>
        /// Whether this member is editable of user
        /// </summary>
        public bool Editable
        {
            get => editable;
            set => SetProperty(ref editable, value);
        }
        private bool editable;

        /// <summary>
        /// Font size of value
        /// </summary>
        public double FontSize
        {
            get => fontSize;
            set => SetProperty(ref fontSize, value);
        }
        private double fontSize;

        /// <summary>
        /// Foreground of value
        /// </summary>
        public Brush Foreground
        {
            get => foreground;
            set => SetProperty(ref foreground, value);
        }
        private Brush foreground;

        /// <summary>
        /// Background of value
        /// </summary>
        public Brush Background
        {
            get => background;
            set => SetProperty(ref background, value);
        }
        private Brush background;


        /// <summary>
        /// Event when value is updated by set function
        /// </summary>
        public event Action<ParamViewModel> UpdateValueEvent;


        /// <summary>
        /// Public constructor to create ParamViewModel
        /// </summary>
        /// <param name="member">Targeted member to binding</param>
        public ParamViewModel(MemberWrapper member)
        {
            this.member = member;
        }


        /// <summary>
        /// Called when group setting button is pressed
        /// </summary>
        /// <param name="obj">Targeted object</param>
        /// <exception cref="FormatException">If value string is invalid</exception>
        public void GetValue(object obj)
        {
            // Parses the entered text into the member's type and writes it into the object.
            var value = ConvertStringToObject(Value, member.Type);

            if (value == null)
            {
                // Parsing yields null on failure; the text is then reported rather than writing a
                // default.
                throw new FormatException("Invalid format : " + member.Name + ", " + Value);
            }
            else
            {
                member.SetValue(obj, value);
            }
        }

        /// <summary>
        /// Called when group getting button is pressed
        /// </summary>
        /// <param name="obj">Targeted object</param>
        public void SetValue(object obj)
        {
            // Copies the member's current value into the text; a null member value shows as empty.
            Value = member.GetValue(obj)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Convert entered string to the given type, null if it's invalid
        /// </summary>
        /// <param name="value">Entered string</param>
        /// <param name="type">Type to convert to</param>
        /// <returns></returns>
        private static object ConvertStringToObject(string value, Type type)
        {
            // Parsing uses the current culture, so decimal separators follow the system locale.
            if (type == typeof(int))
            {
                if (int.TryParse(value, out int data))
                {
                    return data;
                }
            }
            else if (type == typeof(uint))
            {
                if (uint.TryParse(value, out uint data))
                {
                    return data;
                }
            }
            else if (type == typeof(float))
            {
                if (float.TryParse(value, out float data))
                {
                    return data;
                }
            }
            else if (type == typeof(double))
            {
                if (double.TryParse(value, out double data))
                {
                    return data;
                }
            }
            else if (type == typeof(bool))
            {
                if (bool.TryParse(value, out bool data))
                {
                    return data;
                }
            }
            else
            {
                // Any other type receives the raw string, which fails at SetValue unless the
                // member is a string.
                return value;
            }
            return null;
        }
    }
}
