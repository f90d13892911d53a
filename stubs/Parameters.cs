// Stand-in for the host framework's parameters manager: models of typed attributes held by full path.
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Configurations;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Parameters;
using Ps3ParametersManager;

namespace ParametersManager.Valorizations.Attributes
{
	/// <summary>An attribute of a model, keeping a typed value.</summary>
	public interface IAttribute
	{
		string AsString();
		bool AsBoolean();
		object AsObject();
		bool ChangeFrom(object sender, object value);
		bool ChangeFromString(object sender, string value);
	}

	/// <summary>The value keeping shared by the attribute kinds.</summary>
	public abstract class ValueAttribute : IAttribute
	{
		protected object value;

		public virtual string AsString()
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public bool AsBoolean()
		{
			return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}

		public object AsObject()
		{
			return value;
		}

		public bool ChangeFrom(object sender, object newValue)
		{
			object converted = Parse(Convert.ToString(newValue, CultureInfo.InvariantCulture));
			if (converted != null)
			{
				value = converted;
			}
			return converted != null;
		}

		public bool ChangeFromString(object sender, string newValue)
		{
			return ChangeFrom(sender, newValue ?? string.Empty);
		}

		/// <summary>The value parsed from its text, or null when it does not parse.</summary>
		protected abstract object Parse(string text);
	}

	public class StringAttribute : ValueAttribute
	{
		public StringAttribute()
		{
			value = string.Empty;
		}

		protected override object Parse(string text)
		{
			return text;
		}
	}

	public class BooleanAttribute : ValueAttribute
	{
		public BooleanAttribute()
		{
			value = false;
		}

		protected override object Parse(string text)
		{
			bool result;
			return bool.TryParse(text, out result) ? (object)result : null;
		}
	}

	public class UInt16Attribute : ValueAttribute
	{
		public UInt16Attribute()
		{
			value = (ushort)0;
		}

		protected override object Parse(string text)
		{
			ushort result;
			return ushort.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? (object)result : null;
		}

		public bool ChangeFromHexString(object sender, string hexValue)
		{
			ushort result;
			bool isOk = ushort.TryParse(hexValue, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out result);
			if (isOk)
			{
				value = result;
			}
			return isOk;
		}
	}

	public class ListOfStringsAttribute : ValueAttribute
	{
		public ListOfStringsAttribute()
		{
			value = new List<string>();
		}

		public override string AsString()
		{
			return string.Join(",", AsList());
		}

		public List<string> AsList()
		{
			return (List<string>)value;
		}

		/// <summary>A text is a comma-separated list.</summary>
		protected override object Parse(string text)
		{
			return text.Length == 0 ? new List<string>() : text.Split(',').ToList();
		}
	}
}

namespace ParametersManager.Valorizations.Parameters
{
	/// <summary>A parameter of a model.</summary>
	public interface IParameter
	{
		IAttribute GetAttribute(string name);
	}
}

namespace ParametersManager.Valorizations.Configurations
{
	/// <summary>A configuration of a model.</summary>
	public interface IConfiguration
	{
		IConfiguration GetSubConfiguration(string name);
		IParameter GetParameter(string name);
	}
}

namespace ParametersManager.Valorizations.Model
{
	/// <summary>A model of a parameters manager.</summary>
	public interface IModel
	{
		IConfiguration GetConfiguration(string name);
		void SetFileContent(string key, string version, byte[] content);
	}
}

namespace ParametersManager.Architecture
{
	/// <summary>The port of a parameters manager.</summary>
	public interface IParametersManagerPort
	{
		IAttribute GetAttribute(string path);
		object GetElement(string path);
		IModel GetModel(string name);
	}
}

namespace Ps3ParametersManager
{
	/// <summary>The port that turns the consistency checks of a parameters manager off and on.</summary>
	public interface IPs3ParametersManagerPort : IParametersManagerPort
	{
		void DisableConsistency();
		void EnableConsistency();
	}
}

namespace ParametersManager
{
	/// <summary>
	/// A parameters manager holding the attributes of its models by full path
	/// (MDL#..|CFG#..|PRM#..|ATB#.., a |PPT#.. property being one more attribute).
	/// </summary>
	public class ParametersManagerBrick : IPs3ParametersManagerPort
	{
		private readonly Dictionary<string, IAttribute> attributes = new Dictionary<string, IAttribute>();

		/// <summary>The files set into the models, by model path and key.</summary>
		public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

		public IEnumerable<string> AttributePaths
		{
			get { return attributes.Keys; }
		}

		/// <summary>
		/// Reads a model file: one attribute a line, "KIND PATH=DEFAULT", KIND being String, Boolean,
		/// UInt16 or ListOfStrings (comma-separated); lines starting with # are comments.
		/// </summary>
		public static ParametersManagerBrick Load(string fileName)
		{
			ParametersManagerBrick brick = new ParametersManagerBrick();
			foreach (string line in File.ReadAllLines(fileName).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
			{
				int space = line.IndexOf(' ');
				int equal = line.IndexOf('=');
				IAttribute attribute = (IAttribute)Activator.CreateInstance(Type.GetType("ParametersManager.Valorizations.Attributes." + line.Substring(0, space) + "Attribute"));
				attribute.ChangeFromString(brick, line.Substring(equal + 1));
				brick.attributes[line.Substring(space + 1, equal - space - 1)] = attribute;
			}
			return brick;
		}

		public IAttribute GetAttribute(string path)
		{
			IAttribute attribute;
			attributes.TryGetValue(path, out attribute);
			return attribute;
		}

		/// <summary>The attribute at the path, or the model, configuration or parameter holding attributes under it.</summary>
		public object GetElement(string path)
		{
			return GetAttribute(path) ?? (object)ElementAt(path);
		}

		public IModel GetModel(string name)
		{
			return ElementAt("MDL#" + name);
		}

		public void DisableConsistency()
		{
			Trace.WriteLine("Consistency disabled");
		}

		public void EnableConsistency()
		{
			Trace.WriteLine("Consistency enabled");
		}

		internal ModelElement ElementAt(string path)
		{
			return attributes.Keys.Any(p => p.StartsWith(path + "|")) ? new ModelElement(this, path) : null;
		}
	}

	/// <summary>A model, configuration or parameter: the path under which its attributes are held.</summary>
	internal class ModelElement : IModel, IConfiguration, IParameter
	{
		private readonly ParametersManagerBrick brick;
		private readonly string path;

		public ModelElement(ParametersManagerBrick brick, string path)
		{
			this.brick = brick;
			this.path = path;
		}

		public IConfiguration GetConfiguration(string name)
		{
			return brick.ElementAt(path + "|CFG#" + name);
		}

		public IConfiguration GetSubConfiguration(string name)
		{
			return GetConfiguration(name);
		}

		public IParameter GetParameter(string name)
		{
			return brick.ElementAt(path + "|PRM#" + name);
		}

		public IAttribute GetAttribute(string name)
		{
			return brick.GetAttribute(path + "|ATB#" + name);
		}

		public void SetFileContent(string key, string version, byte[] content)
		{
			brick.Files[path + "|" + key] = content;
			Trace.WriteLine("File " + key + " " + version + " set into " + path);
		}
	}
}
