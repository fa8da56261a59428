/*
 * An enum-like class whose instances are ordered and compared only by an integer Index. A static
 * dictionary maps names to indices. The protected Type constructor registers a new entry with the
 * next index and a name read from the given type's public static fields. The string constructor
 * only looks up a name that is already registered. Equality, hashing, the operators and CompareTo
 * all use Index, and null sorts below every instance. Default is created during type
 * initialization as the first registration, with index 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SELVEREN.Common.Licensing
{
	public class Platform : IComparable<Platform>
	{
		private static readonly Dictionary<string, int> Platforms = new Dictionary<string, int>();
		public static readonly Platform Default = new Platform();

		protected readonly int Index;
		protected string VariableName;

		protected Type DerivedType;


		public Platform()
			: this(typeof (Platform))
		{
		}

		public Platform(string name)
		{
			if (Platforms.ContainsKey(name))
			{
				VariableName = name;
				Index = Platforms[name];
			}
			else
			{
				throw new InvalidEnumArgumentException(string.Format("platform does not contain '{0}'", name));
			}
		}

		protected Platform(Type type)
		{
			DerivedType = type;
			var typeInformation = DerivedType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

			var index = 0;
			// Index is the count before this registration, while the field used for the name sits
			// one position behind. For example, a third registration (count 2) gets Index 2 and
			// takes its name from the field at position 1.
			Index = Platforms.Count;
			if (Platforms.Count >= 1)
			{
				index = Platforms.Count - 1;
			}

			if (typeInformation.Length != 0 && index < typeInformation.Length)
			{
				VariableName = typeInformation[index].Name;
			}
			else
			{
				VariableName = string.Empty;
			}

			// If the name is already present, TryAdd keeps the existing entry, so this instance's
			// Index is not recorded under that name.
			Platforms.TryAdd(VariableName, Index);
		}

		public static explicit operator int(Platform platform)
		{
			return platform.Index;
		}

		public static explicit operator Platform(int value)
		{
			if (Platforms == null || !Platforms.ContainsValue(value))
			{
				throw new IndexOutOfRangeException(string.Format("platform does not contian {0}", value));
			}

			// After confirming the value is a registered index, the entry at that position in the
			// dictionary's enumeration supplies the name, and the string constructor rebuilds the
			// instance from it.
			return new Platform(Platforms.ElementAt(value).Key);
		}

		public static int Compare(Platform mp1, Platform mp2)
		{
			// The casts to object stop these null checks from calling the overloaded == operator,
			// which itself calls Compare.
			if ((object)mp1 == null && (object)mp2 == null)
			{
				return 0;
			}

			if ((object)mp1 == null)
			{
				return -1;
			}

			if ((object)mp2 == null)
			{
				return 1;
			}

			if (mp1.Index == mp2.Index)
			{
				return 0;
			}

			if (mp1.Index < mp2.Index)
			{
				return -1;
			}

			return 1;
		}

		public static bool operator ==(Platform p1, Platform p2)
		{
			return Compare(p1, p2) == 0;
		}

		public static bool operator !=(Platform p1, Platform p2)
		{
			return !(p1 == p2);
		}

		public static bool operator <(Platform p1, Platform p2)
		{
			return Compare(p1, p2) < 0;
		}

		public static bool operator >(Platform p1, Platform p2)
		{
			return Compare(p1, p2) > 0;
		}

		public static bool operator <=(Platform p1, Platform p2)
		{
			return Compare(p1, p2) <= 0;
		}

		public static bool operator >=(Platform p1, Platform p2)
		{
			return Compare(p1, p2) >= 0;
		}

		public int CompareTo(Platform other)
		{
			return Compare(this, other);
		}

		protected bool Equals(Platform other)
		{
			// The != here is the overloaded operator, so a null other is handled through Compare's
			// null ordering.
			if (!(other != null))
			{
				return false;
			}

			return Index == other.Index;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((Platform) obj);
		}

		public override int GetHashCode()
		{
			return Index;
		}

		public override string ToString()
		{
			return VariableName;
		}
	}
}
