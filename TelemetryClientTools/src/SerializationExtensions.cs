using System.Xml;
using System.IO;
using System.Runtime.Serialization;


namespace TelemetryClientTools
{
    /// <summary>
    /// Round-trips objects through XML text with DataContractSerializer.
    /// </summary>
    public static class SerializationExtensions
    {
        // SERIALIZE:  string serialized = obj.Serialize();
        // DESERIALIZE;  MyType obj = "".Deserialize<MyType>();
        //
        // EXAMPLE - lines above are the tail end of this example;
        //      MyType obj = new MyType();
        //
        //      obj.A = 1;
        //      obj.B = "SomethingHappened";
        //
        //      string serialized = obj.Serialize();
        //      MyType obj = serialized.Deserialize<MyType>();

        public static string Serialize<T>(this T obj)
        {
            // Uses the runtime type, so a derived object is written with its own contract, not
            // T's.
            DataContractSerializer serializer = new DataContractSerializer(obj.GetType());

            using (var strWriter = new StringWriter())
            {
                using (var tWtr = new XmlTextWriter(strWriter))
                {
                    serializer.WriteObject(tWtr, obj);
                    // Read inside the writer's using; the writer has flushed after WriteObject, so
                    // the text is complete.
                    return strWriter.ToString();
                }
            }
        }


        public static T Deserialize<T>(this string serialized)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));

            using (var strRdr = new StringReader(serialized))
            {
                using (var tRdr = new XmlTextReader(strRdr))
                {
                    // DTDs are rejected and external resources are never resolved while reading.
                    tRdr.DtdProcessing = DtdProcessing.Prohibit;
                    tRdr.XmlResolver = null;
                    return (T)serializer.ReadObject(tRdr);
                }
            }
        }
    }
}
