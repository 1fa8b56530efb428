/*
 * Turns values into XElement trees and back by reflection, for both ends of the RPC channel.
 * Serialize and Deserialize recurse per value and test the shapes in the same order: Null
 * attribute, simple text, dictionary Entry, list Item, then object members by name. The only
 * shared state is a cache of each type's members, filled on first use under a lock. Serializer in
 * Calbedex.Shared.Xml repeats these shape rules to check stored data, so changes here have to be
 * matched there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace CalbedexShared.RPC
{
	/// <summary>
	/// The codec of the RPC protocol, shared by the clients and the server: a value becomes an
	/// element whose text holds a plain value, whose Item children hold a list, whose Entry
	/// children hold a dictionary, and whose other children hold an object's properties by name.
	/// </summary>
	public static class RpcSerializer
	{
		public static XElement Serialize(string elementName, Type type, object value, params object[] attributes)
		{
			var element = new XElement(elementName, attributes);
			if (value == null)
			{
				element.Add(new XAttribute("Null", true));
				return element;
			}
			var actual = value.GetType();
			// The runtime type is written only when it differs from the declared one and is not
			// simple, enumerable or the underlying type of a declared Nullable. So a Double3
			// declared as object gets Type="Calbedex.Shared.Geometry3D.Double3", while an int in
			// an int? slot gets none.
			if (actual != type && !IsSimple(actual) && !typeof(IEnumerable).IsAssignableFrom(actual) && Nullable.GetUnderlyingType(type) != actual)
				element.Add(new XAttribute("Type", actual.FullName));
			// From here the runtime type decides the shape, so a derived object writes all of its
			// own members.
			type = actual;
			// Simple values are tested first, then dictionaries before other enumerables since a
			// dictionary is also IEnumerable. Members are used only for everything else.
			if (IsSimple(type))
				element.Value = ToText(value);
			else if (value is IDictionary dictionary)
			{
				var (keyType, valueType) = DictionaryTypes(type);
				foreach (DictionaryEntry entry in dictionary)
					element.Add(new XElement("Entry", Serialize("Key", keyType, entry.Key), Serialize("Value", valueType, entry.Value)));
			}
			else if (value is IEnumerable list)
			{
				var itemType = ItemType(type);
				foreach (var item in list)
					element.Add(Serialize("Item", itemType, item));
			}
			else
				foreach (var member in Members(type))
					element.Add(Serialize(member.Name, member.Type, member.Get(value)));
			return element;
		}

		public static T Deserialize<T>(XElement element) => (T)Deserialize(element, typeof(T));

		public static object Deserialize(XElement element, Type type)
		{
			if (element == null || (bool?)element.Attribute("Null") == true)
				return null;
			// A Type naming no loaded type falls back to the declared one.
			var typeName = (string)element.Attribute("Type");
			if (typeName != null)
				type = FindType(typeName) ?? type;
			var underlying = Nullable.GetUnderlyingType(type) ?? type;
			if (IsSimple(underlying))
				return FromText(element.Value, underlying);
			// Items are read into an object array and then copied into an array of the element
			// type, which unboxes value-type items.
			if (type.IsArray)
			{
				var items = element.Elements("Item").Select(x => Deserialize(x, type.GetElementType())).ToArray();
				var array = Array.CreateInstance(type.GetElementType(), items.Length);
				Array.Copy(items, array, items.Length);
				return array;
			}
			// true allows a non-public parameterless constructor. A struct is filled in its boxed
			// form by the member setters and returned as that box.
			var instance = Activator.CreateInstance(type, true);
			if (instance is IDictionary dictionary)
			{
				var (keyType, valueType) = DictionaryTypes(type);
				foreach (var entry in element.Elements("Entry"))
					dictionary[Deserialize(entry.Element("Key"), keyType)] = Deserialize(entry.Element("Value"), valueType);
			}
			else if (instance is IList list)
			{
				foreach (var item in element.Elements("Item"))
					list.Add(Deserialize(item, ItemType(type)));
			}
			else
			{
				// Children are matched to members by local name. Unknown children are skipped, and
				// members without a child keep the value the constructor gave them.
				var members = Members(type).ToDictionary(m => m.Name);
				foreach (var child in element.Elements())
					if (members.TryGetValue(child.Name.LocalName, out var member))
						member.Set(instance, Deserialize(child, member.Type));
			}
			return instance;
		}

		static bool IsSimple(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
			|| type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);

		/// <summary>
		/// Dates use the round-trip "o" format and numbers the invariant culture, so text reads
		/// back the same under any culture. Enums are excluded so they are written by name, and
		/// bool falls to ToString as "True" or "False".
		/// </summary>
		static string ToText(object value)
		{
			switch (value)
			{
				case byte[] bytes: return Convert.ToBase64String(bytes);
				case DateTime date: return date.ToString("o", CultureInfo.InvariantCulture);
				case DateTimeOffset date: return date.ToString("o", CultureInfo.InvariantCulture);
				case IFormattable formattable when !(value is Enum): return formattable.ToString(null, CultureInfo.InvariantCulture);
				default: return value.ToString();
			}
		}

		/// <summary>
		/// Enum.Parse accepts the names ToText writes as well as numbers. Remaining primitives go
		/// through Convert.ChangeType with the invariant culture.
		/// </summary>
		static object FromText(string text, Type type)
		{
			if (type == typeof(string)) return text;
			if (type == typeof(byte[])) return Convert.FromBase64String(text);
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			if (type == typeof(Guid)) return Guid.Parse(text);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		static Type ItemType(Type type) => type.IsArray ? type.GetElementType()
			: type.GetInterfaces().Concat(new[] { type }).Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				.Select(i => i.GetGenericArguments()[0]).FirstOrDefault() ?? typeof(object);

		/// <summary>
		/// A type with no IDictionary&lt;,&gt; among its interfaces or itself, such as a Hashtable,
		/// gets object keys and values.
		/// </summary>
		static (Type, Type) DictionaryTypes(Type type)
		{
			var arguments = type.GetInterfaces().Concat(new[] { type })
				.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))?.GetGenericArguments();
			return arguments == null ? (typeof(object), typeof(object)) : (arguments[0], arguments[1]);
		}

		static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);

		class Member
		{
			public string Name;
			public Type Type;
			public Func<object, object> Get;
			public Action<object, object> Set;
		}

		/// <summary>
		/// Per-type member lists, built once and shared by all threads under the lock in Members.
		/// </summary>
		static readonly Dictionary<Type, List<Member>> _members = new Dictionary<Type, List<Member>>();

		/// <summary>
		/// The public properties that can be read and written, and the public fields, less those
		/// marked to be left out.
		/// </summary>
		static IEnumerable<Member> Members(Type type)
		{
			lock (_members)
			{
				if (_members.TryGetValue(type, out var members))
					return members;
				// Properties come before fields, and a name that occurs twice keeps only its first
				// member, so each child element maps to one setter.
				members = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetSetMethod() != null && !Ignored(p))
					.Select(p => new Member { Name = p.Name, Type = p.PropertyType, Get = p.GetValue, Set = p.SetValue })
					.Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => !f.IsInitOnly && !Ignored(f))
						.Select(f => new Member { Name = f.Name, Type = f.FieldType, Get = f.GetValue, Set = f.SetValue }))
					.GroupBy(m => m.Name).Select(g => g.First()).ToList();
				_members[type] = members;
				return members;
			}
		}

		static bool Ignored(MemberInfo member) => member.GetCustomAttributes(true)
			.Any(a => a is IgnoreDataMemberAttribute || a.GetType().Name == "JsonIgnoreAttribute" || a.GetType().Name == "XmlIgnoreAttribute");
	}
}
