/*
 * Turns command text into a list of Command objects from either of two inputs: a JSON array of
 * single-property objects, or one URI-style string that starts with a command name and carries
 * ?name=value&name=value parameters. JsonToCommandList hands each array object to ToCommand, which
 * picks the command type from the first property name. SingleToCommandList picks the command by
 * prefix, collects the positions of every expected parameter name with AddParameterwithIndex and
 * GetIndexForSection, and then cuts the values out with GetParameterValuesFromIndex. All
 * positions, token included, must be collected before cutting, because each value ends where the
 * next recorded parameter begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace CommandAutomation
{
	internal static class ExtensionMethods
	{
		private const string TOKEN = "token";
		private const string ACTIVATE = "activate";
		private const string KEY = "key";
		private const string NAME = "name";
		private const string EMAIL = "email";
		private const string DEACTIVATE = "deactivate";
		private const string ACTIVATETRIAL = "activate-trial";
		private const string MAINVIEW = "mainview";
		private const string QUIT = "quit";
		private const string RESTART = "restart";
		private const string UPDATE = "update";
		private const string CRASH = "CRASH";
		private const string EXCEPTION = "EXCEPTION";
		private const string DEBUG = "DEBUG";
		private const string SETSOURCE = "setSource";
		private const string SETCONTEXTSOURCE = "setContextSource";
		private const string PASTEFROMCLIPBOARD = "pasteFromClipboard";
		private const string COPYTOCLIPBOARD = "copyToClipboard";
		private const string PATHS = "paths";
		private const string LABEL = "label";
		private const string SETDESTINATION = "setDestination";
		private const string PATH = "path";
		private const string ADDTRANSFERS = "addTransfers";
		private const string RESET = "reset";
		private const string TYPE = "type";
		private const string SOURCES = "sources";
		private const string DESTINATIONS = "destinations";
		private const string SETFOLDERFORMAT = "setFolderFormat";
		private const string FORMAT = "format";
		private const string SETINCREMENTER = "setIncrementer";
		private const string INCREMENTER = "incrementer";

		/// <summary>
		/// Builds the command list in array order. Items that ToCommand maps to null, such as a
		/// token entry or an unknown name, are left out, so [{"token":"t"},{"quit":{}}] yields one
		/// Quit.
		/// </summary>
		public static List<Command> JsonToCommandList(this string json) {
			List<Command> list = new List<Command>();
			// JArray.Parse throws when the text is not a JSON array, and Children<JObject> passes
			// over any item that is not an object.
			foreach (JObject item in JArray.Parse(json).Children<JObject>()) {
				Command command = item.ToCommand();
				if (command != null) {
					list.Add(command);
				}
			}

			return list;
		}

		private static Command ToCommand(this JObject job) {
			// Only the first property name decides the command, and an object with no properties
			// makes the [0] index throw. The name is lowercased, but every test below ignores case
			// anyway.
			string text = job.Properties().ToList()[0].Name.ToLowerInvariant();
			if (text.Equals("token", StringComparison.InvariantCultureIgnoreCase)) {
				return null;
			}

			if (text.Equals("mainview", StringComparison.InvariantCultureIgnoreCase)) {
				return new Mainview();
			}

			if (text.Equals("restart", StringComparison.InvariantCultureIgnoreCase)) {
				return new Restart();
			}

			if (text.Equals("quit", StringComparison.InvariantCultureIgnoreCase)) {
				return new Quit();
			}

			if (text.Equals("update", StringComparison.InvariantCultureIgnoreCase)) {
				return new Update();
			}

			if (text.Equals("CRASH", StringComparison.InvariantCultureIgnoreCase)) {
				return new SentryCrash();
			}

			if (text.Equals("EXCEPTION", StringComparison.InvariantCultureIgnoreCase)) {
				return new SentryException();
			}

			if (text.Equals("DEBUG", StringComparison.InvariantCultureIgnoreCase)) {
				return new EnableDebugLogging();
			}

			if (text.Equals("activate-trial", StringComparison.InvariantCultureIgnoreCase)) {
				// job.First is the first property and its First is that property's value, which is
				// deserialized into the command type. Commands built with new ignore the value.
				return job.First.First.ToObject<RequestTrial>();
			}

			if (text.Equals("activate", StringComparison.InvariantCultureIgnoreCase)) {
				return job.First.First.ToObject<Activate>();
			}

			if (text.Equals("deactivate", StringComparison.InvariantCultureIgnoreCase)) {
				return new Deactivate();
			}

			if (text.Equals("setSource", StringComparison.InvariantCultureIgnoreCase)) {
				return job.First.First.ToObject<SetSource>();
			}

			if (text.Equals("setContextSource", StringComparison.InvariantCultureIgnoreCase)) {
				return job.First.First.ToObject<SetContextSource>();
			}

			if (text.Equals("copyToClipboard", StringComparison.InvariantCultureIgnoreCase)) {
				return job.First.First.ToObject<CopyToClipboard>();
			}

			if (text.Equals("pasteFromClipboard", StringComparison.InvariantCultureIgnoreCase)) {
				return job.First.First.ToObject<PasteFromClipboard>();
			}

			if (text.Equals("setDestination", StringComparison.InvariantCultureIgnoreCase)) {
				return job.First.First.ToObject<SetDestination>();
			}

			if (text.Equals("addTransfers", StringComparison.InvariantCultureIgnoreCase)) {
				return new Addtransfers();
			}

			if (text.Equals("reset", StringComparison.InvariantCultureIgnoreCase)) {
				return job.First.First.ToObject<Reset>();
			}

			if (text.Equals("setFolderFormat", StringComparison.InvariantCultureIgnoreCase)) {
				return job.First.First.ToObject<Setfolderformat>();
			}

			if (text.Equals("setIncrementer", StringComparison.InvariantCultureIgnoreCase)) {
				return job.First.First.ToObject<Setincrementer>();
			}

			return null;
		}

		/// <summary>
		/// Parses one argument string whose text starts with the command name, e.g.
		/// setContextSource?path=a%20b&amp;token=t. The first matching prefix wins, so at most one
		/// command is returned, and a string matching no prefix gives an empty list.
		/// </summary>
		public static List<Command> SingleToCommandList(this string arguments) {
			List<Command> list = new List<Command>();
			List<Tuple<string, int>> indexes = new List<Tuple<string, int>>();
			// Token positions are recorded for every command even though no token value is read,
			// so that a token parameter ends the value before it instead of being swallowed into
			// it.
			arguments.AddParameterwithIndex("token", indexes);
			if (arguments.StartsWith("mainview", StringComparison.InvariantCultureIgnoreCase)) {
				list.Add(new Mainview());
			} else if (arguments.StartsWith("quit", StringComparison.InvariantCultureIgnoreCase)) {
				list.Add(new Quit());
			} else if (arguments.StartsWith("restart", StringComparison.InvariantCultureIgnoreCase)) {
				list.Add(new Restart());
			} else if (arguments.StartsWith("update", StringComparison.InvariantCultureIgnoreCase)) {
				list.Add(new Update());
			} else if (arguments.StartsWith("CRASH", StringComparison.InvariantCultureIgnoreCase)) {
				list.Add(new SentryCrash());
			} else if (arguments.StartsWith("EXCEPTION", StringComparison.InvariantCultureIgnoreCase)) {
				list.Add(new SentryException());
			} else if (arguments.StartsWith("DEBUG", StringComparison.InvariantCultureIgnoreCase)) {
				list.Add(new EnableDebugLogging());
			} else if (arguments.StartsWith("deactivate", StringComparison.InvariantCultureIgnoreCase)) {
				list.Add(new Deactivate());
			} else if (arguments.StartsWith("activate-trial", StringComparison.InvariantCultureIgnoreCase)) {
				// Tested ahead of the plain activate branch because activate-trial also starts
				// with activate. The email is kept as received, with no URL decoding.
				arguments.AddParameterwithIndex("email", indexes);
				string email = arguments.GetParameterValuesFromIndex(indexes).FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("email", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2;
				list.Add(new RequestTrial {
					email = email
				});
			} else if (arguments.StartsWith("activate", StringComparison.InvariantCultureIgnoreCase)) {
				// key, name and email are taken undecoded from one shared cut of the string, and a
				// parameter that is absent leaves its field null.
				arguments.AddParameterwithIndex("key", indexes);
				arguments.AddParameterwithIndex("name", indexes);
				arguments.AddParameterwithIndex("email", indexes);
				List<Tuple<string, string>> parameterValuesFromIndex = arguments.GetParameterValuesFromIndex(indexes);
				string key = parameterValuesFromIndex.FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("key", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2;
				string name = parameterValuesFromIndex.FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("name", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2;
				string email2 = parameterValuesFromIndex.FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("email", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2;
				list.Add(new Activate {
					key = key,
					name = name,
					email = email2
				});
			} else if (arguments.StartsWith("setSource", StringComparison.InvariantCultureIgnoreCase)) {
				arguments.AddParameterwithIndex("paths", indexes);
				arguments.AddParameterwithIndex("label", indexes);
				List<Tuple<string, string>> parameterValues = arguments.GetParameterValuesFromIndex(indexes);
				string pathList = parameterValues.FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("paths", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2;
				string label = HttpUtility.UrlDecode(parameterValues.FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("label", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2);
				// Accepts "[a,b]" or "a,b". A missing paths parameter leaves pathList null and Trim
				// throws. Splitting happens before URL decoding, so only a literal comma separates
				// paths while an encoded %2C stays inside one path.
				pathList = pathList.Trim('[', ']');
				string[] paths = pathList.Split(',');
				for (int i = 0; i < paths.Length; i++) {
					// UrlDecode also turns '+' into a space, so a path holding a plus sign needs
					// it sent as %2B. Quotes and spaces are trimmed after decoding.
					paths[i] = HttpUtility.UrlDecode(paths[i]).Trim(' ', '"');
				}

				list.Add(new SetSource {
					paths = paths,
					label = label
				});
			} else if (arguments.StartsWith("setContextSource", StringComparison.InvariantCultureIgnoreCase)) {
				arguments.AddParameterwithIndex("path", indexes);
				string path = arguments.GetParameterValuesFromIndex(indexes).FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("path", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2;
				// A quoted, encoded value such as %22a%20b%22 becomes a b after decoding and
				// trimming.
				path = HttpUtility.UrlDecode(path).Trim(' ', '"');
				list.Add(new SetContextSource {
					path = path
				});
			} else if (arguments.StartsWith("setDestination", StringComparison.InvariantCultureIgnoreCase)) {
				arguments.AddParameterwithIndex("path", indexes);
				string path = HttpUtility.UrlDecode(arguments.GetParameterValuesFromIndex(indexes).FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("path", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2);
				// The value is URL-decoded twice, once at the lookup and once here, so %2520 first
				// becomes %20 and then a space.
				path = HttpUtility.UrlDecode(path).Trim(' ', '"');
				list.Add(new SetDestination {
					path = path
				});
			} else if (arguments.StartsWith("pasteFromClipboard", StringComparison.InvariantCultureIgnoreCase)) {
				arguments.AddParameterwithIndex("path", indexes);
				string path = arguments.GetParameterValuesFromIndex(indexes).FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("path", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2;
				path = HttpUtility.UrlDecode(path).Trim(' ', '"');
				list.Add(new PasteFromClipboard {
					path = path
				});
			} else if (arguments.StartsWith("copyToClipboard", StringComparison.InvariantCultureIgnoreCase)) {
				arguments.AddParameterwithIndex("path", indexes);
				List<Tuple<string, string>> parameterValues = arguments.GetParameterValuesFromIndex(indexes);
				string path = parameterValues.FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("path", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2;
				// This flag is removed before decoding because, as the last parameter, its text
				// would otherwise stay in the path value; any value in any casing is removed.
				int hedgeIndex = path.IndexOf("&showHedge=", StringComparison.OrdinalIgnoreCase);
				if (hedgeIndex > -1) {
					path = path.Substring(0, hedgeIndex);
				}

				path = HttpUtility.UrlDecode(path).Trim(' ', '"');
				list.Add(new CopyToClipboard {
					path = path
				});
			} else if (arguments.StartsWith("addTransfers", StringComparison.InvariantCultureIgnoreCase)) {
				list.Add(new Addtransfers());
			} else if (arguments.StartsWith("reset", StringComparison.InvariantCultureIgnoreCase)) {
				List<string> types = new List<string>();
				arguments.AddParameterwithIndex("type", indexes);
				string type = arguments.GetParameterValuesFromIndex(indexes).FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("type", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2;
				// type holds zero or one element: an absent or empty type gives an empty array,
				// and the value is not URL-decoded.
				if (!string.IsNullOrEmpty(type)) {
					types.Add(type);
				}

				list.Add(new Reset {
					type = types.ToArray()
				});
			} else if (arguments.StartsWith("setFolderFormat", StringComparison.InvariantCultureIgnoreCase)) {
				arguments.AddParameterwithIndex("format", indexes);
				// Decoded once and, unlike the path commands, not trimmed of quotes or spaces.
				string format = HttpUtility.UrlDecode(arguments.GetParameterValuesFromIndex(indexes).FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("format", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2);
				list.Add(new Setfolderformat {
					format = format
				});
			} else if (arguments.StartsWith("setIncrementer", StringComparison.InvariantCultureIgnoreCase)) {
				arguments.AddParameterwithIndex("incrementer", indexes);
				// Convert.ToInt32 gives 0 for a null string, so a missing incrementer sets 0. A
				// non-numeric value throws FormatException, and one outside the int range throws
				// OverflowException.
				int incrementer = Convert.ToInt32(arguments.GetParameterValuesFromIndex(indexes).FirstOrDefault((Tuple<string, string> parameter) => {
					return parameter.Item1.Equals("incrementer", StringComparison.InvariantCultureIgnoreCase);
				})?.Item2);
				list.Add(new Setincrementer {
					incrementer = incrementer
				});
			}

			return list;
		}

		/// <summary>
		/// Appends every occurrence of ?parameter= or &amp;parameter= to the shared list as a pair
		/// of the name and the position of its separator. Repeated parameters are all recorded, and
		/// GetParameterValuesFromIndex then orders them by position.
		/// </summary>
		private static void AddParameterwithIndex(this string arguments, string parameter, List<Tuple<string, int>> indexes) {
			int startIndex = 0;
			while (GetIndexForSection(arguments, parameter, startIndex, out startIndex)) {
				indexes.Add(new Tuple<string, int>(parameter, startIndex));
				// Skips the separator, the name and the '=' so the same match is not found again
				// on the next pass.
				startIndex += parameter.Length + 2;
			}
		}

		/// <summary>
		/// Finds the next ?section= or &amp;section= at or after startIndex, and a '?' match
		/// anywhere later is preferred over an earlier '&amp;' match. The leading separator and
		/// trailing '=' keep path from matching paths= or a longer name ending in path. The search
		/// is case-sensitive, so ?Path= is not found.
		/// </summary>
		private static bool GetIndexForSection(string arguments, string section, int startIndex, out int index) {
			index = arguments.IndexOf("?" + section + "=", startIndex);
			if (index > -1) {
				return true;
			}

			index = arguments.IndexOf("&" + section + "=", startIndex);
			if (index > -1) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sorts the recorded positions and cuts each value from just after its '=' up to the next
		/// recorded separator, while the last value runs to the end of the string. Any ?x= or
		/// &amp;x= that was not recorded stays inside the value before it, and an empty list gives
		/// an empty result.
		/// </summary>
		private static List<Tuple<string, string>> GetParameterValuesFromIndex(this string arguments, List<Tuple<string, int>> indexes) {
			List<Tuple<string, string>> list = new List<Tuple<string, string>>();
			indexes = indexes.OrderBy((Tuple<string, int> T) => T.Item2).ToList();
			for (int i = 0; i < indexes.Count; i++) {
				if (i < indexes.Count - 1) {
					// For setContextSource?path=a%20b&token=t, path sits at 16 and token at 27, so
					// the start is 16+4+2=22, the length is 27-16-4-2=5, and the value is a%20b.
					list.Add(new Tuple<string, string>(indexes[i].Item1, arguments.Substring(indexes[i].Item2 + indexes[i].Item1.Length + 2, indexes[i + 1].Item2 - indexes[i].Item2 - indexes[i].Item1.Length - 2)));
				} else if (indexes[i].Item2 < arguments.Length) {
					list.Add(new Tuple<string, string>(indexes[i].Item1, arguments.Substring(indexes[i].Item2 + indexes[i].Item1.Length + 2)));
				}
			}

			return list;
		}
	}
}
