/*
 * Defines a contract for reading a T from a path or stream and writing one back. An XML-specific
 * extension adds reader and writer overloads, namespace prefixes and an encoding style, matching
 * the member set of System.Xml.Serialization.XmlSerializer.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SELVEREN.Common.Win.Serialization;

public interface ISerializer<T>
{
    T Deserialize(string filePath);

    T Deserialize(Stream stream);


    void Serialize(Stream stream, T objectToSerialize);

    void Serialize(string filePath, T objectToSerialize);
}

public interface IXmlSerializer<T>: ISerializer<T>
{
    /// <summary>
    /// Lets a caller check that the reader is positioned on an element this serializer can read,
    /// before Deserialize throws on it.
    /// </summary>
    bool CanDeserialize(XmlReader xmlReader);

    T Deserialize(TextReader textReader);

    T Deserialize(XmlReader xmlReader);

    /// <summary>
    /// encodingStyle names a SOAP encoding to apply. The overloads without it use literal XML.
    /// </summary>
    T Deserialize(XmlReader xmlReader, string encodingStyle);

    void Serialize(TextWriter textWriter, T objectToSerialize);

    void Serialize(XmlWriter xmlWriter, T objectToSerialize);

    void Serialize(string filePath, T objectToSerialize, XmlSerializerNamespaces namespaces);

    void Serialize(Stream stream, T objectToSerialize, XmlSerializerNamespaces namespaces);

    void Serialize(TextWriter textWriter, T objectToSerialize, XmlSerializerNamespaces namespaces);

    void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces);

    void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces, string encodingStyle);
}
