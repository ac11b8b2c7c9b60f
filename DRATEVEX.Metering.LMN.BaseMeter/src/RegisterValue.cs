using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using DRATEVEX.Metering.LMN.BaseMeter.Annotations;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.Metering.LMN.BaseMeter
{
    /// <summary>
    /// One register of a base meter and the value last read from it.
    /// </summary>
    public class RegisterValue : INotifyPropertyChanged
    {
        private object value;

        public RegisterValue(BaseMeterDevice device, ObisId id, RegisterCategory category)
        {
            Device = device;
            Id = id;
            Category = category;
        }

        public BaseMeterDevice Device { get; }

        public ObisId Id { get; }

        public RegisterCategory Category { get; }

        /// <summary>
        /// A bool, ulong, long or byte[] as read, or the ResultCode with which the meter refused the
        /// read.
        /// </summary>
        public object Value
        {
            get => value;
            set
            {
                this.value = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Writes the value to this register, then reads it again.
        /// </summary>
        public ResultCode WriteValue(object value)
        {
            return WriteValue(value, Id);
        }

        /// <summary>
        /// Writes the value to the target register, then reads this register again.
        /// </summary>
        public ResultCode WriteValue(object value, ObisId target)
        {
            var result = Device.Write(target, value);
            Value = Device.Read(Id);
            return result;
        }

        /// <summary>
        /// A value as written in a register file or typed by a user: true or false, a decimal number
        /// (ulong), 0x and hex bytes, or "text" (its ASCII bytes).
        /// </summary>
        public static object Parse(string text)
        {
            if (bool.TryParse(text, out var flag))
                return flag;
            if (ulong.TryParse(text, out var number))
                return number;
            if (text.StartsWith("0x"))
                return Convert.FromHexString(text.Substring(2));
            return Encoding.ASCII.GetBytes(text.Trim('"'));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
