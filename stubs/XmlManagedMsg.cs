// Stand-in for the message library's XML and JSON codecs: messages of stubs/Messages.cs to and from XML
// (members as attributes or child elements) and to JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace XmlManagedMsg
{
    public static class XMLDecoder
    {
        private static readonly Type[] MessageTypes = typeof(Message).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Message))).ToArray();

        /// <summary>
        /// The message that [xml] holds: the class named by its root element (ClassName or Prefix_ClassName,
        /// Prefix being its library's name less "Msg"); null when no class fits or the XML is malformed.
        /// </summary>
        public static object ReadXml(string xml)
        {
            XElement root;
            try
            {
                root = XElement.Parse(xml ?? "");
            }
            catch (XmlException)
            {
                return null;
            }
            string[] name = root.Name.LocalName.Split('_', 2);
            Type type = MessageTypes.FirstOrDefault(t => name.Length == 1 ? t.Name == name[0]
                : t.Name == name[1] && t.DeclaringType.Name == name[0] + "Msg");
            return type == null ? null : Read(type, root);
        }

        private static object Read(Type type, XElement element)
        {
            var message = (Message)Activator.CreateInstance(type);
            var members = element.Attributes().Select(a => (a.Name.LocalName, (object)a.Value))
                .Concat(element.Elements().Select(e => (e.Name.LocalName, (object)e)));
            foreach (var (name, node) in members)
            {
                FieldInfo field = type.GetField(name);
                if (field == null)
                {
                    message.extra ??= new Dictionary<string, object>();
                    message.extra[name] = message.extra.TryGetValue(name, out object earlier)
                        ? (earlier as List<object> ?? new List<object>() { earlier }).Append(Loose(node)).ToList()
                        : Loose(node);
                }
                else if (field.FieldType.IsGenericType)
                {
                    var list = (IList)(field.GetValue(message) ?? Activator.CreateInstance(field.FieldType));
                    list.Add(Value(field.FieldType.GetGenericArguments()[0], node));
                    field.SetValue(message, list);
                }
                else
                {
                    field.SetValue(message, Value(field.FieldType, node));
                }
            }
            return message;
        }

        private static object Value(Type type, object node)
        {
            if (type.IsSubclassOf(typeof(Message)))
            {
                return Read(type, (XElement)node);
            }
            string text = node is XElement e ? e.Value : (string)node;
            return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>A member no class declares: its text, or its attributes and child elements.</summary>
        private static object Loose(object node)
        {
            if (!(node is XElement e) || !e.HasAttributes && !e.HasElements)
            {
                return node is XElement text ? text.Value : node;
            }
            var members = new Dictionary<string, object>();
            foreach (XAttribute a in e.Attributes())
            {
                members[a.Name.LocalName] = a.Value;
            }
            foreach (var group in e.Elements().GroupBy(c => c.Name.LocalName))
            {
                members[group.Key] = group.Count() == 1 ? Loose(group.First()) : group.Select(Loose).ToList();
            }
            return members;
        }
    }

    public static class XMLEncoder
    {
        /// <summary>[message] as XML; enums by name when [fromEnumsToBestName], else by number.</summary>
        public static string encode(object message, bool fromEnumsToBestName)
        {
            return Write(message.GetType().Name, message, fromEnumsToBestName).ToString(SaveOptions.DisableFormatting);
        }

        private static XElement Write(string name, object value, bool enumNames)
        {
            var element = new XElement(name);
            var members = value.GetType().GetFields().Select(f => (f.Name, f.GetValue(value)))
                .Concat((value as Message)?.extra?.Select(m => (m.Key, m.Value)) ?? Enumerable.Empty<(string, object)>());
            foreach (var (member, memberValue) in members)
            {
                if (memberValue is Enum enumValue)
                {
                    element.SetAttributeValue(member, enumNames ? enumValue.ToString() : Convert.ToInt64(enumValue));
                }
                else if (memberValue is Message child)
                {
                    element.Add(Write(member, child, enumNames));
                }
                else if (memberValue is IEnumerable list && !(memberValue is string))
                {
                    foreach (object item in list)
                    {
                        element.Add(item is Message m ? Write(member, m, enumNames) : new XElement(member, item));
                    }
                }
                else if (memberValue != null)
                {
                    element.SetAttributeValue(member, memberValue);
                }
            }
            return element;
        }
    }

    public static class JsonEncoder
    {
        /// <summary>[message] as JSON; enums by name when [fromEnumsToBestName], else by number.</summary>
        public static string encode(object message, bool writeEnums, bool fromEnumsToBestName, bool skipNullMembers)
        {
            var options = new JsonSerializerOptions() { IncludeFields = true };
            if (fromEnumsToBestName)
            {
                options.Converters.Add(new JsonStringEnumConverter());
            }
            if (skipNullMembers)
            {
                options.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            }
            return JsonSerializer.Serialize(message, message.GetType(), options);
        }
    }
}
