// Stand-in for Mono.Android's Java.Lang types that the app uses: a Java object that wraps a .NET
// value (a byte array or an array of objects, as an intent's "pdus" extra holds) and StringBuilder.
namespace Java.Lang
{
    public class Object
    {
        readonly object value;

        Object(object value) { this.value = value; }

        public static implicit operator Object(byte[] value) => new Object(value);
        public static implicit operator Object(Object[] value) => new Object(value);
        public static explicit operator byte[](Object value) => (byte[])value.value;
        public static explicit operator Object[](Object value) => (Object[])value.value;
    }

    public class StringBuilder
    {
        readonly System.Text.StringBuilder text = new System.Text.StringBuilder();

        public StringBuilder Append(string value)
        {
            text.Append(value);
            return this;
        }

        public override string ToString() => text.ToString();
    }
}
