/*
 * Reflection-driven XML persistence for MonoBehaviour fields, storing only per-object overrides. A
 * field qualifies when its type derives directly from Detached or Detachable, when it carries
 * [Serialized], or when its type carries [SerializedClass]. Serialize(GameObject) writes a Root
 * element with one child per component type that produced output. Deserialize(GameObject) finds
 * each component's element by type name and passes its children to the field-level Deserialize.
 * Detached wrappers are written only while they differ from their default, and Reset returns them
 * to it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System;

public class DetatchedSerialization {
    /// <summary>
    /// Covers instance fields of any visibility. Static fields are skipped, and GetFields does not
    /// return private fields declared in base classes.
    /// </summary>
    public const BindingFlags flags = BindingFlags.Instance | 
        BindingFlags.NonPublic |
        BindingFlags.Public;

    /// <summary>
    /// Serialized is placed on fields; SerializedClass is placed on types whose fields should be
    /// recursed into.
    /// </summary>
    public class Serialized : PropertyAttribute { }
    public class SerializedClass : Attribute { }


    /// <summary>
    /// Fragment conformance allows several top-level elements and no declaration, so the text can
    /// be spliced into another writer with WriteRaw.
    /// </summary>
    static XmlWriter CreateXMLWriter(out StringBuilder sb)
    {
        sb = new StringBuilder();

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.ConformanceLevel = ConformanceLevel.Fragment;
        settings.OmitXmlDeclaration = true;
        settings.NewLineChars = "\r\n";

        XmlWriter writer = XmlWriter.Create(sb, settings);
        return writer;
    }
    /// <summary>
    /// Each component is written to its own buffer and spliced in only when its writer left the
    /// Start state, meaning it wrote something. If no component wrote anything the result is the
    /// empty string; e.g. a GameObject whose only wrapper field is not detached serializes to
    /// empty.
    /// </summary>
    public static string Serialize(GameObject obj)
    {
        bool hadContents = false;
        StringBuilder sb = new StringBuilder();
        XmlWriter rootWriter = CreateXMLWriter(out sb);
        rootWriter.WriteStartElement("Root");
        Component[] components = obj.GetComponents<MonoBehaviour>();
        foreach (Component component in components)
        {
            if (HasSerializableFields(component))
            {
                StringBuilder itemSB = new StringBuilder();
                XmlWriter componentWriter = CreateXMLWriter(out itemSB);
                Serialize(component, componentWriter);
                if (componentWriter.WriteState != WriteState.Start)
                {
                    // Flushing first ensures the buffer holds the component's complete text before
                    // it is copied.
                    componentWriter.Flush();
                    // The element is named by the short type name, which Deserialize later matches
                    // with /Root/TypeName.
                    rootWriter.WriteStartElement(component.GetType().Name);
                    rootWriter.WriteRaw(itemSB.ToString());
                    rootWriter.WriteEndElement();
                    hadContents = true;
                }
            }
        }
        rootWriter.WriteEndElement();
        rootWriter.Flush();
        return hadContents ? sb.ToString() : string.Empty;
    }
    public static bool Deserialize(GameObject obj, string serialized, 
        bool dontThrowException = true)
    {
        // An empty string means there is nothing to apply and returns at once; a null string
        // throws on Length.
        if (serialized.Length == 0)
            return true;
        var reader = new StringReader(serialized);
        var document = new XmlDocument();
        // With no resolver set, external resources referenced by the text are not fetched.
        document.XmlResolver = null;
        // Parsing sits outside the try block, so malformed XML throws regardless of
        // dontThrowException.
        document.Load(reader);
        Component[] components = obj.GetComponents<MonoBehaviour>();
        foreach (Component component in components)
        {
            if (HasSerializableFields(component))
            {
                string typeName = component.GetType().Name;
                // Only the first element with this name is used, so components sharing a type name
                // all read the same element.
                XmlNode node = document.SelectSingleNode("/Root/" + typeName);
                if (node != null)
                {
                    try
                    {
                        Deserialize(node, component);
                    }
                    catch (Exception e)
                    {
                        // With the flag set, one component's error is logged and the loop
                        // continues with the rest. Otherwise the first error propagates and later
                        // components stay untouched. The method returns true whenever it
                        // completes.
                        if (dontThrowException)
                        {
                            Debug.Log("deserialization error:\n" + e.ToString());
                        }
                        else
                        {
                            throw e;
                        }
                    }
                }
            }
        }
        return true;
    }
    /// <summary>
    /// Resets only wrapper fields declared directly on each component. [Serialized] values and
    /// fields inside SerializedClass objects keep their values.
    /// </summary>
    public static void Reset(GameObject obj)
    {
        Component[] components = obj.GetComponents<MonoBehaviour>();
        foreach (Component component in components)
        {
            if (HasSerializableFields(component))
            {
                ResetDetachedFields(component);
            }
        }
    }
    public static bool HasSerializableFields(System.Object obj)
    {
        FieldInfo[] fields = obj.GetType().GetFields(flags);
        foreach (FieldInfo field in fields)
        {
            if (IsSerializableField(field))
            {
                return true;
            }
        }

        return false;
    }


    public static bool IsDetachedField(FieldInfo field)
    {
        // Only the immediate base type is checked. The six wrapper classes below qualify, while
        // Detached and Detachable themselves, or classes deriving from a wrapper, do not.
        if (field.FieldType.BaseType == typeof(Detached) ||
            field.FieldType.BaseType == typeof(Detachable))
            return true;

        return false;
    }
    public static bool IsSerializableField(FieldInfo field)
    {
        if (IsDetachedField(field))
            return true;

        if (((Serialized[])field.GetCustomAttributes(typeof(Serialized), true)).Length > 0)
            return true;

        if ((field.FieldType.GetCustomAttributes(typeof(SerializedClass), true)
            as SerializedClass[]).Length > 0)
            return true;

        return false;
    }
    /// <summary>
    /// Writes one element per qualifying field, named after the field. Wrappers appear only while
    /// IsDetached is true, e.g.
    /// &lt;f&gt;&lt;DetachableFloat&gt;&lt;detached&gt;true&lt;/detached&gt;&lt;detachedData&gt;2.5&lt;/detachedData&gt;&lt;/DetachableFloat&gt;&lt;/f&gt;.
    /// SerializedClass fields recurse into a separate buffer and appear only if the nested object
    /// wrote something. Other fields go through XmlSerializer, except empty List&lt;Vector2&gt;
    /// values, which are left out.
    /// </summary>
    public static void Serialize(System.Object obj, XmlWriter writer)
    {
        FieldInfo[] fields = obj.GetType().GetFields(DetatchedSerialization.flags);

        foreach (FieldInfo field in fields)
        {
            if (IsSerializableField(field))
            {
                SerializedClass[] classAttr = (field.FieldType.GetCustomAttributes(typeof(SerializedClass),
                    true) as SerializedClass[]);
                if (IsDetachedField(field))
                {
                    Detached detachedField = field.GetValue(obj) as Detached;
                    if (detachedField.IsDetached())
                    {
                        writer.WriteStartElement(field.Name);
                        detachedField.Serialize(writer);
                        writer.WriteEndElement();
                    }
                }
                else if (classAttr.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    XmlWriter containerWriter = CreateXMLWriter(out sb);
                    System.Object classObj = field.GetValue(obj);
                    Serialize(classObj, containerWriter);

                    if (containerWriter.WriteState != WriteState.Start)
                    {
                        containerWriter.Flush();
                        writer.WriteStartElement(field.Name);
                        writer.WriteRaw(sb.ToString());
                        writer.WriteEndElement();
                    }
                    
                }
                else
                {
                    bool include = true;
                    if (field.FieldType == typeof(List<Vector2>))
                    {
                        include = ((List<Vector2>)field.GetValue(obj)).Count > 0;
                    }
                    if (include)
                    {
                        writer.WriteStartElement(field.Name);
                        // XmlSerializer writes its own root element for the value inside the field
                        // element, and that is what the reader in Deserialize finds in InnerXml.
                        XmlSerializer serializer = new XmlSerializer(field.FieldType);
                        serializer.Serialize(writer, field.GetValue(obj));
                        writer.WriteEndElement();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Matches each child element to a field by name through GetField, skipping names with no
    /// field. Wrappers and SerializedClass objects are filled in place on the existing instance.
    /// Other fields receive a fresh value built by XmlSerializer.
    /// </summary>
    public static void Deserialize(XmlNode node, System.Object obj)
    {
        XmlNodeList children = node.ChildNodes;
        for (int i = 0; i < children.Count; i++)
        {
            XmlNode child = children[i];
            FieldInfo field = obj.GetType().GetField(child.Name, flags);
            if (field != null)
            {
                SerializedClass[] classAttr = (field.FieldType.GetCustomAttributes(typeof(SerializedClass), 
                    true) as SerializedClass[]);

                // The reader runs over the child's inner markup, so it starts before the wrapper's
                // own element, which the wrapper's Deserialize opens with ReadStartElement.
                StringReader stringReader = new StringReader(child.InnerXml);
                XmlReader reader = XmlReader.Create(stringReader);
                if (IsDetachedField(field))
                {
                    Detached detachedField = field.GetValue(obj) as Detached;
                    detachedField.Deserialize(reader);
                }
                else if (classAttr.Length > 0)
                {
                    // Recurses with the XmlNode rather than the reader, so the nested object's
                    // fields are matched by element name in the same way.
                    Deserialize(child, field.GetValue(obj));
                }
                else
                {
                    XmlSerializer serializer = new XmlSerializer(field.FieldType);
                    field.SetValue(obj, serializer.Deserialize(reader));
                }
            }
        }
    }
    /// <summary>
    /// Resets only top-level wrapper fields; objects behind SerializedClass fields are not visited.
    /// </summary>
    public static void ResetDetachedFields(System.Object obj)
    {
        FieldInfo[] fields = obj.GetType().GetFields(flags);

        foreach (FieldInfo field in fields)
        {
            if (IsSerializableField(field) && IsDetachedField(field))
            {
                Detached detachedField = field.GetValue(obj) as Detached;
                detachedField.Reset();
            }
        }
    }

    #region detatchables
    /// <summary>
    /// The contract every wrapper meets: write and read its override, return to its default, and
    /// report whether it currently differs from that default.
    /// </summary>
    public abstract class Detached
    {
        public abstract void Serialize(XmlWriter writer);
        public abstract void Deserialize(XmlReader reader);
        public abstract void Reset();
        public abstract bool IsDetached();
    }
    /// <summary>
    /// Adds access to the default value as text, for wrappers that keep the default beside an
    /// explicit detached flag.
    /// </summary>
    public abstract class Detachable : Detached
    {
        public abstract string DefaultValue();
        public abstract void SetDefaultValue(string value);
    }
    #endregion

    #region primitives
    /// <summary>
    /// Keeps the default in data and the override in detachedData, with the detached flag choosing
    /// between them. Reset clears the flag but keeps detachedData, so setting the flag again brings
    /// back the last override.
    /// </summary>
    [Serializable]
    public class DetachableFloat : Detachable
    {
        public bool detached = false;
        public float data = 0;
        public float detachedData = 0;

        public override string DefaultValue()
        {
            return data.ToString();
        }
        public override void SetDefaultValue(string value)
        {
            float f;
            // Parsed with the invariant culture, so 1.5 reads the same on every locale; text that
            // does not parse leaves data unchanged.
            if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f))
            {
                data = f;
            }
        }
        public override bool IsDetached()
        {
            return detached;
        }
        public override void Reset()
        {
            detached = false;
        }
        /// <summary>
        /// detachedData is written only while detached. Deserialize reads in exactly this order, so
        /// the two methods must change together.
        /// </summary>
        public override void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("DetachableFloat");
            writer.WriteStartElement("detached");
                writer.WriteValue(detached);
            writer.WriteEndElement();
            if (detached)
            {
                writer.WriteStartElement("detachedData");
                    writer.WriteValue(detachedData);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public override void Deserialize(XmlReader reader)
        {
            reader.ReadStartElement();
            reader.ReadStartElement();
            // ReadContentAsBoolean accepts true, false, 1 and 0.
            detached = reader.ReadContentAsBoolean();
            reader.ReadEndElement();
            if (detached)
            {
                reader.ReadStartElement();
                detachedData = reader.ReadContentAsFloat();
                reader.ReadEndElement();
            }
            reader.ReadEndElement();
        }
        /// <summary>
        /// A plain float converts to a wrapper that is not detached, with both values equal. For
        /// example, starting from 2, setting detached and detachedData 5 makes it read as 5, and
        /// after Reset it reads as 2 again.
        /// </summary>
        public static implicit operator DetachableFloat(float val)
        {
            return new DetachableFloat() { data = val, detachedData = val };
        }
        public static implicit operator float(DetachableFloat ddata)
        {
            return ddata.detached ? ddata.detachedData : ddata.data;
        }
    }


    /// <summary>
    /// Same flag-and-default scheme as DetachableFloat, for int.
    /// </summary>
    [Serializable]
    public class DetachableInt : Detachable
    {
        public bool detached = false;
        public int data = 0;
        public int detachedData = 0;

        public override string DefaultValue()
        {
            return data.ToString();
        }
        public override void SetDefaultValue(string value)
        {
            int f;
            if (int.TryParse(value, out f))
            {
                data = f;
            }
        }
        public override bool IsDetached()
        {
            return detached;
        }
        public override void Reset()
        {
            detached = false;
        }
        public override void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("DetachableInt");
            writer.WriteStartElement("detached");
            writer.WriteValue(detached);
            writer.WriteEndElement();
            if (detached)
            {
                writer.WriteStartElement("detachedData");
                writer.WriteValue(detachedData);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public override void Deserialize(XmlReader reader)
        {
            reader.ReadStartElement();
            reader.ReadStartElement();
            detached = reader.ReadContentAsBoolean();
            reader.ReadEndElement();
            if (detached)
            {
                reader.ReadStartElement();
                detachedData = reader.ReadContentAsInt();
                reader.ReadEndElement();
            }
            reader.ReadEndElement();
        }
        public static implicit operator DetachableInt(int val)
        {
            return new DetachableInt() { data = val, detachedData = val };
        }
        public static implicit operator int(DetachableInt ddata)
        {
            return ddata.detached ? ddata.detachedData : ddata.data;
        }
    }

    /// <summary>
    /// Has no flag: the value counts as detached whenever detachedData differs from defaultData.
    /// [NonSerialized] keeps defaultData out of Unity's stored data, so only detachedData is saved.
    /// </summary>
    [Serializable]
    public class DetachedFloat : Detached
    {
        public float detachedData = 0;
        [NonSerialized]
        public float defaultData = 0;

        public override bool IsDetached()
        {
            // Uses exact comparison. With default 1 and detachedData 1 nothing is written; any
            // change, however small, makes the value detached.
            return detachedData != defaultData;
        }
        public override void Reset()
        {
            detachedData = defaultData;
        }
        public override void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("DetachedFloat");
            writer.WriteValue(detachedData);
            writer.WriteEndElement();

        }

        public override void Deserialize(XmlReader reader)
        {
            reader.ReadStartElement();
            detachedData = reader.ReadContentAsFloat();
            reader.ReadEndElement();
        }
        /// <summary>
        /// Converting from a plain value sets both fields, so the new wrapper starts out not
        /// detached.
        /// </summary>
        public static implicit operator DetachedFloat(float val)
        {
            return new DetachedFloat() { detachedData = val, defaultData = val };
        }
        public static implicit operator float(DetachedFloat ddata)
        {
            return ddata.detachedData;
        }
    }
    /// <summary>
    /// Same difference-from-default scheme as DetachedFloat, for int.
    /// </summary>
    [Serializable]
    public class DetachedInt : Detached
    {
        public int detachedData = 0;
        [NonSerialized]
        public int defaultData = 0;

        public override bool IsDetached()
        {
            return detachedData != defaultData;
        }
        public override void Reset()
        {
            detachedData = defaultData;
        }
        public override void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("DetachedInt");
            writer.WriteValue(detachedData);
            writer.WriteEndElement();

        }

        public override void Deserialize(XmlReader reader)
        {
            reader.ReadStartElement();
            detachedData = reader.ReadContentAsInt();
            reader.ReadEndElement();
        }
        public static implicit operator DetachedInt(int val)
        {
            return new DetachedInt() { detachedData = val, defaultData = val };
        }
        public static implicit operator int(DetachedInt ddata)
        {
            return ddata.detachedData;
        }
    }
    /// <summary>
    /// Same scheme for bool; the value is detached only while detachedData is the opposite of
    /// defaultData.
    /// </summary>
    [Serializable]
    public class DetachedBool : Detached
    {
        public bool detachedData = false;
        [NonSerialized]
        public bool defaultData = false;

        public override bool IsDetached()
        {
            return detachedData != defaultData;
        }
        public override void Reset()
        {
            detachedData = defaultData;
        }
        public override void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("DetachedBool");
            writer.WriteValue(detachedData);
            writer.WriteEndElement();

        }

        public override void Deserialize(XmlReader reader)
        {
            reader.ReadStartElement();
            detachedData = reader.ReadContentAsBoolean();
            reader.ReadEndElement();
        }
        public static implicit operator DetachedBool(bool val)
        {
            return new DetachedBool() { detachedData = val, defaultData = val };
        }
        public static implicit operator bool(DetachedBool data)
        {
            return data.detachedData;
        }
    }
    /// <summary>
    /// Same scheme for strings. C# != compares string contents, so equal text held in a different
    /// instance is not detached.
    /// </summary>
    [Serializable]
    public class DetachedString : Detached
    {
        public string detachedData;
        [NonSerialized]
        public string defaultData;

        public override bool IsDetached()
        {
            return detachedData != defaultData;
        }
        public override void Reset()
        {
            detachedData = defaultData;
        }
        public override void Serialize(XmlWriter writer)
        {
            writer.WriteStartElement("DetachedString");
            // Where Environment.NewLine is \n, line breaks are rewritten as \r\n before writing.
            writer.WriteString("_" + detachedData.Replace(System.Environment.NewLine, "\r\n"));
            writer.WriteEndElement();
        }

        public override void Deserialize(XmlReader reader)
        {
            reader.ReadStartElement();
            detachedData = reader.ReadContentAsString();
            // This silly "_" is so that the XML serializer doesn't strip new lines from the string
            if (detachedData.StartsWith("_"))
            {
                // Only one leading character is removed, so a value that itself starts with _
                // round-trips: _abc is written as __abc and read back as _abc.
                detachedData = detachedData.Substring(1);
            }
            reader.ReadEndElement();
        }
        public static implicit operator DetachedString(string val)
        {
            return new DetachedString() { detachedData = val, defaultData = val };
        }
        public static implicit operator string(DetachedString ddata)
        {
            return ddata.detachedData;
        }
    }
    #endregion
}
