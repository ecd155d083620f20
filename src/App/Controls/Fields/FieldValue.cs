/*
 * Holds a field's value as a string and reads it back as an int, a bool or an IPAddress according
 * to its FieldValueType. Writes go through Filter or an invariant-culture conversion, and
 * ValueChanged fires only when the stored string actually differs. Enabled raises EnabledChanged,
 * and Click raises Clicked only for buttons. The With* methods set up spinner, slider, range and
 * choice options after construction and return this so calls can be chained. Conversion and
 * arithmetic operators let a field be used directly as a bool or an int.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace PelreLia.App.Controls.Fields
{
    internal class FieldValue
    {
        private string displayName;
        private string value;
        private ISet<string> values;
        private IDictionary<string, string> valueNames;

        internal event Action<FieldValue> ValueChanged;
        internal event Action<FieldValue> Clicked;
        internal event Action<FieldValue> EnabledChanged;

        internal FieldValueType Type { get; }
        internal string Id { get; }

        internal string DisplayName
        {
            get { return displayName; }
            set
            {
                // Because && short-circuits, the assignment runs only for Button fields. For any
                // other type the setter leaves displayName unchanged and raises nothing.
                if (Type == FieldValueType.Button && displayName != (displayName = value))
                    OnValueChanged();
            }
        }

        internal string Value
        {
            get { return value; }
            set
            {
                // Filter returns the current value for rejected input, so nothing changes and no
                // event fires. For example, on an Integer field "abc" is ignored and "007" is
                // stored as "7".
                if (this.value != (this.value = Filter(value)))
                    OnValueChanged();
            }
        }

        internal int IntValue
        {
            get
            {
                // Text that does not parse, including null, reads as 0.
                if (!int.TryParse(value, out var val))
                    return 0;

                return val;
            }
            set
            {
                // Unlike the Value setter, this path applies the Min/Max range through Clamp
                // before storing.
                if (this.value != (this.value = value.Clamp(Min, Max).ToString(CultureInfo.InvariantCulture)))
                    OnValueChanged();
            }
        }

        internal bool BoolValue
        {
            get
            {
                // Text that does not parse reads as false.
                return bool.TryParse(value, out bool val) && val;
            }
            set
            {
                // bool.ToString gives "True" or "False", and bool.TryParse reads either back
                // regardless of case.
                if (this.value != (this.value = value.ToString(CultureInfo.InvariantCulture)))
                    OnValueChanged();
            }
        }

        internal IPAddress IPValue
        {
            get
            {
                if (!IPAddress.TryParse(value, out var val))
                    return null;

                return val;
            }
            set
            {
                if (this.value != (this.value = value.ToString()))
                    OnValueChanged();
            }
        }

        /// <summary>
        /// The set is created on first use. WithValue checks the backing field for null to detect
        /// its first call.
        /// </summary>
        internal ISet<string> Values => values ?? (values = new HashSet<string>());
        private IDictionary<string, string> ValueNames => valueNames ?? (valueNames = new Dictionary<string, string>());
        internal bool Spinner { get; private set; } = false;
        internal bool Slider { get; private set; } = false;
        internal int Min { get; private set; } = 0;
        internal int Max { get; private set; } = 100;
        private bool enabled = true;

        internal bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != (enabled = value))
                    OnEnabledChanged();
            }
        }

        /// <summary>
        /// The initial value is stored without Filter and without raising ValueChanged.
        /// </summary>
        internal FieldValue(string id, FieldValueType type, string value, string displayName = null)
        {
            Id = id;
            Type = type;
            this.value = value;
            this.displayName = displayName;
        }

        /// <summary>
        /// A three-argument call with a string third argument binds here, not to the overload
        /// above, because C# prefers the candidate that needs no optional parameters filled. Such a
        /// call therefore requires a Button.
        /// </summary>
        internal FieldValue(string id, FieldValueType type, string displayName)
            : this(id, type, "", displayName)
        {
            if (type != FieldValueType.Button)
                throw new ArgumentException("OutputParam with no value must be ParamType.Button");
        }

        internal FieldValue(string id, FieldValueType type, int value, string displayName = null)
            : this(id, type, value.ToString(CultureInfo.InvariantCulture), displayName)
        {
        }

        internal FieldValue(string id, FieldValueType type, bool value, string displayName = null)
            : this(id, type, value.ToString(CultureInfo.InvariantCulture), displayName)
        {
        }

        internal FieldValue(string id, FieldValueType type, IPAddress value, string displayName = null)
            : this(id, type, value.ToString(), displayName)
        {
        }

        /// <summary>
        /// Spinner and Slider exclude each other, and the last call wins.
        /// </summary>
        internal FieldValue WithSpinner()
        {
            Spinner = true;
            Slider = false;
            return this;
        }

        internal FieldValue WithSlider()
        {
            Spinner = false;
            Slider = true;
            return this;
        }

        /// <summary>
        /// The range is used only by the IntValue setter, and the current value is not re-clamped
        /// here.
        /// </summary>
        internal FieldValue WithRange(int min, int max)
        {
            Min = min;
            Max = max;
            return this;
        }

        /// <summary>
        /// The first option added also becomes the current value, and later calls only add options.
        /// A duplicate value is ignored by the set, but its display name is overwritten.
        /// </summary>
        internal FieldValue WithValue(string value, string valueName = null)
        {
            if (values == null)
                this.value = value;
            Values.Add(value);

            if (valueName != null)
                ValueNames[value] = valueName;

            return this;
        }

        /// <summary>
        /// Returns the value itself when no display name was registered for it.
        /// </summary>
        internal string ValueName(string value)
        {
            if (valueNames == null || !valueNames.ContainsKey(value))
                return value;

            return valueNames[value];
        }

        /// <summary>
        /// Returns the canonical text for valid input, or the current value when the input is
        /// rejected. A Choice accepts only values added through WithValue, and other types pass the
        /// input through unchanged.
        /// </summary>
        private string Filter(string value)
        {
            switch (Type)
            {
                case FieldValueType.Boolean:
                    {
                        if (!bool.TryParse(value, out bool val))
                            return this.value;

                        return val.ToString(CultureInfo.InvariantCulture);
                    }

                case FieldValueType.Integer:
                    {
                        if (!int.TryParse(value, out int val))
                            return this.value;

                        return val.ToString(CultureInfo.InvariantCulture);
                    }

                case FieldValueType.IPAddress:
                    {
                        if (!IPAddress.TryParse(value, out var val))
                            return this.value;

                        return val.ToString();
                    }

                case FieldValueType.Choice:
                    {
                        if (!Values.Contains(value))
                            return this.value;

                        return value;
                    }

                default: return value;
            }
        }

        /// <summary>
        /// These conversions do not check Type. A non-Boolean field converts to false unless its
        /// text parses as a bool.
        /// </summary>
        public static implicit operator bool(FieldValue param) { return param.BoolValue; }
        public static implicit operator int(FieldValue param) { return param.IntValue; }
        public static implicit operator IPAddress(FieldValue param) { return param.IPValue; }
        public static implicit operator FieldValueType(FieldValue param) { return param.Type; }

        public void Click()
        {
            if (Type != FieldValueType.Button)
                return;

            Clicked?.Invoke(this);
        }

        /// <summary>
        /// True for any non-Boolean field, so !field reads as "not a true boolean".
        /// </summary>
        public static bool operator !(FieldValue param)
        {
            return param.Type != FieldValueType.Boolean || !param.BoolValue;
        }

        /// <summary>
        /// A non-Integer field yields 0 whatever rhs is.
        /// </summary>
        public static int operator +(FieldValue param, int rhs)
        {
            if (param.Type != FieldValueType.Integer)
                return 0;

            return param.IntValue + rhs;
        }

        public static int operator -(FieldValue param, int rhs)
        {
            if (param.Type != FieldValueType.Integer)
                return 0;

            return param.IntValue - rhs;
        }

        /// <summary>
        /// This goes through the IntValue setter, so the result is clamped and ValueChanged fires
        /// only on a real change. For example, at Max 100 a value of 100 stays 100 and raises
        /// nothing.
        /// </summary>
        public static FieldValue operator ++(FieldValue param)
        {
            if (param.Type == FieldValueType.Integer)
                param.IntValue += 1;

            return param;
        }

        public static FieldValue operator --(FieldValue param)
        {
            if (param.Type == FieldValueType.Integer)
                param.IntValue -= 1;

            return param;
        }

        private void OnValueChanged()
        {
            ValueChanged?.Invoke(this);
        }

        private void OnEnabledChanged()
        {
            EnabledChanged?.Invoke(this);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
