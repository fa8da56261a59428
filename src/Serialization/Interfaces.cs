/*
 * Defines the serializer contracts. The general one reads and writes a T through a file path or a
 * stream. The XML one adds overloads for text and XML readers and writers, namespace prefixes and
 * encoding styles.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SELVEREN.Common.Serialization
{
	public interface ISerializer<T>
	{
		T Deserialize(string filePath);
		T Deserialize(Stream stream);

		void Serialize(Stream stream, T objectToSerialize);
		void Serialize(string filePath, T objectToSerialize);

	}
	/// <summary>
	/// CanDeserialize lets a caller check that the reader's current element matches T before
	/// calling one of the Deserialize overloads.
	/// </summary>
	public interface IXmlSerializer<T> : ISerializer<T>
	{
		bool CanDeserialize(XmlReader xmlReader);
		T Deserialize(TextReader textReader);
		T Deserialize(XmlReader xmlReader);
		T Deserialize(XmlReader xmlReader, string encodingStyle);

		void Serialize(TextWriter textWriter, T objectToSerialize);
		void Serialize(XmlWriter xmlWriter, T objectToSerialize);
		void Serialize(string filePath, T objectToSerialize, XmlSerializerNamespaces namespaces);
		void Serialize(Stream stream, T objectToSerialize, XmlSerializerNamespaces namespaces);
		void Serialize(TextWriter textWriter, T objectToSerialize, XmlSerializerNamespaces namespaces);
		void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces);
		void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces, string encodingStyle);
	}

}
