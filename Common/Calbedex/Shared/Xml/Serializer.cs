/*
 * Wraps the RPC codec for stored XML. Serialize hands a value to RpcSerializer under a name taken
 * from its type. Deserialize first walks the element tree alongside the expected type with Check,
 * and throws before any object is built if a required member has no element. Check must follow the
 * codec's layout and member choice, so its IsSimple, Members and Ignored rules repeat
 * RpcSerializer's. If the two drift apart, valid data can be rejected or gaps let through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using CalbedexShared.RPC;

namespace Calbedex.Shared.Xml
{
	/// <summary>
	/// Writes objects to XML and reads them back, in the RPC codec's format. Reading checks that
	/// every member of an object is there, so data stored in an older shape fails with
	/// ArgumentMissingException instead of coming back half empty; members marked
	/// [DataMember(IsRequired = false)] may be missing.
	/// </summary>
	public class Serializer
	{
		public class ArgumentMissingException : Exception
		{
			public ArgumentMissingException(string message) : base(message)
			{
			}
		}

		public XElement Serialize<T>(T value)
		{
			// Generic roots are named Value instead of a name like List`1; other type names are
			// escaped into valid XML names.
			var name = XmlConvert.EncodeLocalName(typeof(T).IsGenericType ? "Value" : typeof(T).Name);
			return RpcSerializer.Serialize(name, typeof(T), value);
		}

		public T Deserialize<T>(XElement element)
		{
			Check(element, typeof(T));
			return RpcSerializer.Deserialize<T>(element);
		}

		static void Check(XElement element, Type type)
		{
			// The walk stops at an absent element or one marked Null, which covers an absent
			// optional member. A Type attribute switches to that runtime type when it is loaded
			// and keeps the declared type otherwise.
			if (element == null || (bool?)element.Attribute("Null") == true)
				return;
			var typeName = (string)element.Attribute("Type");
			if (typeName != null)
				type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null) ?? type;
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (IsSimple(type))
				return;
			// Dictionaries are tested before plain enumerables, since they are enumerable too. For
			// both, only entries or items are checked, never members.
			var dictionary = Generic(type, typeof(IDictionary<,>));
			if (dictionary != null)
			{
				foreach (var entry in element.Elements("Entry"))
				{
					Check(entry.Element("Key"), dictionary[0]);
					Check(entry.Element("Value"), dictionary[1]);
				}
				return;
			}
			if (typeof(IEnumerable).IsAssignableFrom(type))
			{
				var itemType = type.IsArray ? type.GetElementType() : Generic(type, typeof(IEnumerable<>))?[0] ?? typeof(object);
				foreach (var item in element.Elements("Item"))
					Check(item, itemType);
				return;
			}
			// Element order does not matter, and extra elements pass. Only a required member with
			// no child element fails.
			foreach (var (name, memberType, optional) in Members(type))
			{
				var child = element.Element(name);
				if (child == null && !optional)
					throw new ArgumentMissingException($"{type.FullName}.{name} is missing in the stored data");
				Check(child, memberType);
			}
		}

		static bool IsSimple(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
			|| type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]);

		static Type[] Generic(Type type, Type definition) => type.GetInterfaces().Concat(new[] { type })
			.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == definition)?.GetGenericArguments();

		/// <summary>
		/// The members the codec writes: public read/write properties and public fields, less
		/// those it leaves out.
		/// </summary>
		static IEnumerable<(string, Type, bool)> Members(Type type)
		{
			foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetSetMethod() != null && !Ignored(p))
					yield return (p.Name, p.PropertyType, Optional(p));
			foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				if (!f.IsInitOnly && !Ignored(f))
					yield return (f.Name, f.FieldType, Optional(f));
		}

		/// <summary>
		/// Only an explicit IsRequired = false counts as optional; a member without DataMember is
		/// required.
		/// </summary>
		static bool Optional(MemberInfo member) => member.GetCustomAttribute<DataMemberAttribute>()?.IsRequired == false;

		static bool Ignored(MemberInfo member) => member.GetCustomAttributes(true)
			.Any(a => a is IgnoreDataMemberAttribute || a.GetType().Name == "JsonIgnoreAttribute" || a.GetType().Name == "XmlIgnoreAttribute");
	}
}
