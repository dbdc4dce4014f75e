// Stands in for Java.Lang (Mono.Android's Java bindings): Object, boxed values, Throwable, Class.
namespace Java.Lang
{
    public partial class Object : System.IDisposable
    {
        public Object() { }
        public Object(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Nothing is released here; the object is only marked, whereas Mono.Android's Dispose
        /// drops the Java reference.
        /// </summary>
        public void Dispose() { IsDisposed = true; Dispose(true); }
        protected virtual void Dispose(bool disposing) { }

        // A boxed .NET value travels as Java.Lang.Object, as the binding's implicit conversions allow.
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(bool value) => Boolean.ValueOf(value);
        public static implicit operator Object(string? value) => value is null ? null! : new String(value);
        public static explicit operator int(Object value) => System.Convert.ToInt32(((Boxed)value).Value);
        public static explicit operator long(Object value) => System.Convert.ToInt64(((Boxed)value).Value);
        public static explicit operator string?(Object? value) => value?.ToString();
    }

    public abstract partial class Boxed : Object, System.IConvertible
    {
        public abstract object Value { get; }
        /// <summary>
        /// For a Boolean this gives True or False, where Java's Boolean.toString gives lower-case
        /// true or false.
        /// </summary>
        public override string ToString() => System.Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
        public override bool Equals(object? obj) => obj is Boxed b && Equals(Value, b.Value);
        public override int GetHashCode() => Value.GetHashCode();
        System.TypeCode System.IConvertible.GetTypeCode() => System.Type.GetTypeCode(Value.GetType());
        bool System.IConvertible.ToBoolean(System.IFormatProvider? p) => System.Convert.ToBoolean(Value, p);
        byte System.IConvertible.ToByte(System.IFormatProvider? p) => System.Convert.ToByte(Value, p);
        char System.IConvertible.ToChar(System.IFormatProvider? p) => System.Convert.ToChar(Value, p);
        System.DateTime System.IConvertible.ToDateTime(System.IFormatProvider? p) => System.Convert.ToDateTime(Value, p);
        decimal System.IConvertible.ToDecimal(System.IFormatProvider? p) => System.Convert.ToDecimal(Value, p);
        double System.IConvertible.ToDouble(System.IFormatProvider? p) => System.Convert.ToDouble(Value, p);
        short System.IConvertible.ToInt16(System.IFormatProvider? p) => System.Convert.ToInt16(Value, p);
        int System.IConvertible.ToInt32(System.IFormatProvider? p) => System.Convert.ToInt32(Value, p);
        long System.IConvertible.ToInt64(System.IFormatProvider? p) => System.Convert.ToInt64(Value, p);
        sbyte System.IConvertible.ToSByte(System.IFormatProvider? p) => System.Convert.ToSByte(Value, p);
        float System.IConvertible.ToSingle(System.IFormatProvider? p) => System.Convert.ToSingle(Value, p);
        string System.IConvertible.ToString(System.IFormatProvider? p) => System.Convert.ToString(Value, p) ?? "";
        object System.IConvertible.ToType(System.Type t, System.IFormatProvider? p) => System.Convert.ChangeType(Value, t, p);
        ushort System.IConvertible.ToUInt16(System.IFormatProvider? p) => System.Convert.ToUInt16(Value, p);
        uint System.IConvertible.ToUInt32(System.IFormatProvider? p) => System.Convert.ToUInt32(Value, p);
        ulong System.IConvertible.ToUInt64(System.IFormatProvider? p) => System.Convert.ToUInt64(Value, p);
    }

    public partial class Integer : Boxed { public Integer(int v) { IntValue = v; } public int IntValue { get; } public override object Value => IntValue; public static explicit operator int(Integer i) => i.IntValue; }
    public partial class Long : Boxed { public Long(long v) { LongValue = v; } public long LongValue { get; } public override object Value => LongValue; }
    public partial class Boolean : Boxed
    {
        Boolean(bool v) { BooleanValue = v; }
        public bool BooleanValue { get; }
        public override object Value => BooleanValue;
        public static readonly Boolean True = new(true);
        public static readonly Boolean False = new(false);
        public static Boolean ValueOf(bool value) => value ? True : False;
    }
    public interface ICharSequence { }
    public partial class String : Boxed, ICharSequence { public String(string v) { StringValue = v; } public string StringValue { get; } public override object Value => StringValue; public override string ToString() => StringValue; }

    public partial class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string? message, System.Exception? inner = null) : base(message, inner) { }
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);
    }
    public partial class Exception : Throwable { public Exception() { } public Exception(string? message) : base(message) { } }
    public partial class SecurityException : Exception { public SecurityException(string? message) : base(message) { } }

    public partial class Class : Object
    {
        Class(System.Type type) { Type = type; }
        public System.Type Type { get; }
        public static Class FromType(System.Type type) => new(type);
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }
    [System.AttributeUsage(System.AttributeTargets.Parameter | System.AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : System.Attribute { }
}
