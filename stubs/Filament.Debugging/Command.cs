// Replacement of Filament.Debugging's debug commands, written from how Lorbetor calls them: [Command] marks a static method that the console runs by its alias.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Filament.Debugging
{
	/// <summary>
	/// Marks a static method as a debug command; once found by Parse, the attribute runs its method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public sealed class Command : Attribute
	{
		static private readonly Dictionary<string, Command> s_Commands = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
		static private bool s_Parsed;

		private readonly string m_Alias;
		private readonly string m_Description;
		private MethodInfo m_Method;

		public Command(string inAlias, string inDescription = null)
		{
			m_Alias = inAlias;
			m_Description = inDescription ?? string.Empty;
		}

		public string Alias { get { return m_Alias; } }
		public string Description { get { return m_Description; } }

		/// <summary>
		/// Scans the loaded assemblies for [Command] methods, a type at a time.
		/// </summary>
		static public IEnumerator Parse
		{
			get { return ParseRoutine(); }
		}

		static private IEnumerator ParseRoutine()
		{
			if (s_Parsed)
				yield break;
			s_Parsed = true;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (IsSystemAssembly(assembly))
					continue;
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type type in types)
				{
					if (type != null)
						ParseType(type);
				}
				yield return null;
			}
		}

		static private bool IsSystemAssembly(Assembly inAssembly)
		{
			string name = inAssembly.GetName().Name;
			return name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
				|| name == "mscorlib" || name == "netstandard" || name.StartsWith("xunit", StringComparison.Ordinal);
		}

		static private void ParseType(Type inType)
		{
			foreach (MethodInfo method in inType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				Command cmd = method.GetCustomAttribute<Command>();
				if (cmd == null)
					continue;
				cmd.m_Method = method;
				if (s_Commands.ContainsKey(cmd.m_Alias))
					Debug.LogWarning("[Command] Duplicate command alias " + cmd.m_Alias + " on " + inType.FullName + "." + method.Name);
				else
					s_Commands.Add(cmd.m_Alias, cmd);
			}
		}

		/// <summary>
		/// Returns the command with the given alias, or null.
		/// </summary>
		static public Command GetCommand(string inAlias)
		{
			if (!s_Parsed)
			{
				IEnumerator parse = ParseRoutine();
				while (parse.MoveNext()) { }
			}
			Command cmd;
			s_Commands.TryGetValue(inAlias ?? string.Empty, out cmd);
			return cmd;
		}

		static internal IEnumerable<Command> AllCommands()
		{
			GetCommand(null);
			return s_Commands.Values;
		}

		/// <summary>
		/// Runs the command's method, converting the arguments to its parameter types.
		/// </summary>
		public void Execute(List<string> inArgs)
		{
			ParameterInfo[] parameters = m_Method.GetParameters();
			object[] values = new object[parameters.Length];
			int argCount = inArgs != null ? inArgs.Count : 0;
			for (int i = 0; i < parameters.Length; i++)
			{
				ParameterInfo param = parameters[i];
				if (i < argCount)
				{
					if (!TryConvert(inArgs[i], param.ParameterType, out values[i]))
					{
						Debug.LogWarning("[Command] " + m_Alias + ": cannot read '" + inArgs[i] + "' as " + param.ParameterType.Name + " for " + param.Name);
						return;
					}
				}
				else if (param.HasDefaultValue)
				{
					values[i] = param.DefaultValue;
				}
				else
				{
					Debug.LogWarning("[Command] " + m_Alias + ": missing argument " + param.Name);
					return;
				}
			}

			m_Method.Invoke(null, values);
		}

		static private bool TryConvert(string inText, Type inType, out object outValue)
		{
			outValue = null;
			try
			{
				if (inType == typeof(string))
					outValue = inText;
				else if (inType.IsEnum)
					outValue = Enum.Parse(inType, inText, true);
				else if (inType == typeof(bool) && (inText == "1" || inText == "0"))
					outValue = inText == "1";
				else
					outValue = Convert.ChangeType(inText, inType, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	/// <summary>
	/// The console's own commands and the aliases it accepts for commands.
	/// </summary>
	static public class DefaultCommands
	{
		static private readonly Dictionary<string, string> s_Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "?", "help" },
		};

		/// <summary>
		/// Returns the command name that the given alias stands for.
		/// </summary>
		static public bool GetAlias(string inName, out string outCommand)
		{
			return s_Aliases.TryGetValue(inName ?? string.Empty, out outCommand);
		}

		[Command("help", "Lists the commands")]
		static private void Help()
		{
			foreach (Command cmd in Command.AllCommands())
				Debug.Log(cmd.Alias + " - " + cmd.Description);
		}
	}
}
