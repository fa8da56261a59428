/*
 * Implements the XML serializer contract for T by passing each call to one framework XmlSerializer
 * built for typeof(T). The file path overloads open a FileStream, forward to the matching stream
 * overload and dispose the stream afterwards. Every other overload hands its stream, reader or
 * writer straight through. Deserialized results are cast back to T.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SELVEREN.Common.Serialization
{
	public class XmlSerializer<T> : IXmlSerializer<T>
	{
		/// <summary>
		/// Created once in the constructor and shared by every overload, so all calls use the same
		/// mapping of T.
		/// </summary>
		private readonly System.Xml.Serialization.XmlSerializer _serializer;

		public XmlSerializer()
		{
			_serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
		}


		public T Deserialize(string filePath)
		{
			// Opened read-only with FileShare.Read, so other readers can hold the file at the same
			// time. The using block closes it even if deserialization throws.
			using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return Deserialize(fileStream);
			}
		}

		public T Deserialize(Stream stream)
		{
			return (T)_serializer.Deserialize(stream);
		}

		public T Deserialize(TextReader textReader)
		{
			return (T)_serializer.Deserialize(textReader);
		}



		public T Deserialize(XmlReader xmlReader)
		{
			return (T)_serializer.Deserialize(xmlReader);
		}

		public T Deserialize(XmlReader xmlReader, string encodingStyle)
		{
			return (T)_serializer.Deserialize(xmlReader, encodingStyle);
		}




		public void Serialize(Stream stream, T objectToSerialize)
		{
			_serializer.Serialize(stream, objectToSerialize);
		}

		public void Serialize(string filePath, T objectToSerialize)
		{
			// FileMode.Create replaces any existing file, truncating it before anything is
			// written.
			using (var fileStream = new FileStream(filePath, FileMode.Create))
			{
				Serialize(fileStream, objectToSerialize);
			}
		}




		public void Serialize(TextWriter textWriter, T objectToSerialize)
		{
			_serializer.Serialize(textWriter, objectToSerialize);
		}

		public void Serialize(XmlWriter xmlWriter, T objectToSerialize)
		{
			_serializer.Serialize(xmlWriter, objectToSerialize);
		}




		public bool CanDeserialize(XmlReader xmlReader)
		{
			return _serializer.CanDeserialize(xmlReader);
		}


		/// <summary>
		/// Works like the two-argument file overload, but the given namespaces set the prefixes
		/// written into the output.
		/// </summary>
		public void Serialize(string filePath, T objectToSerialize, XmlSerializerNamespaces namespaces)
		{
			using (var fileStream = new FileStream(filePath, FileMode.Create))
			{
				Serialize(fileStream, objectToSerialize, namespaces);
			}
		}

		public void Serialize(Stream stream, T objectToSerialize, XmlSerializerNamespaces namespaces)
		{
			_serializer.Serialize(stream, objectToSerialize, namespaces);
		}

		public void Serialize(TextWriter textWriter, T objectToSerialize, XmlSerializerNamespaces namespaces)
		{
			_serializer.Serialize(textWriter, objectToSerialize, namespaces);
		}

		public void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces)
		{
			_serializer.Serialize(xmlWriter, objectToSerialize, namespaces);
		}

		public void Serialize(XmlWriter xmlWriter, T objectToSerialize, XmlSerializerNamespaces namespaces, string encodingStyle)
		{
			_serializer.Serialize(xmlWriter, objectToSerialize, namespaces, encodingStyle);
		}
	}
}
