// Stand-in for the document server's command-line loader (DsAxess) and the server itself: runs the
// .dsx scripts DAVupDoc writes against a local folder that plays the server's repository.
//
// Usage: DsAxess "<script>"
//
// Repository (the folder named by "setparam server <folder>"): one file per object,
// <repo>/<Type>-<N>.properties, UTF-8, lines "name=value", always with "title=" and "parent="
// (the parent collection's handle, empty for Collection-1). A document put into the repository
// also has its content in <repo>/<Type>-<N>.content. N is numbered across all types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DsAxess
{
	// One object of the repository: a collection or a document, with its properties in order.
	class DsObject
	{
		public string Type;
		public int N;
		public List<KeyValuePair<string, string>> Props = new List<KeyValuePair<string, string>>();

		public string Handle { get { return Type + "-" + N; } }

		public string Get(string name)
		{
			foreach (KeyValuePair<string, string> p in Props)
			{
				if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					return p.Value;
				}
			}
			return "";
		}

		public void Set(string name, string value)
		{
			for (int i = 0; i < Props.Count; i++)
			{
				if (string.Equals(Props[i].Key, name, StringComparison.OrdinalIgnoreCase))
				{
					Props[i] = new KeyValuePair<string, string>(Props[i].Key, value);
					return;
				}
			}
			Props.Add(new KeyValuePair<string, string>(name, value));
		}
	}

	class Loader
	{
		const int MaxSteps = 1000000;
		static readonly Encoding Utf8 = new UTF8Encoding(false);
		static readonly Regex ObjectFile = new Regex(@"^(.+)-(\d+)\.(properties|content)$");

		string repo;                    // the server's repository folder, null until "setparam server"
		bool loggedIn;
		bool echo = true;
		int current = 1;                // the current collection's number
		string localDir = Directory.GetCurrentDirectory();
		Dictionary<string, DsObject> objects = new Dictionary<string, DsObject>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> vars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		StringBuilder log = new StringBuilder();

		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("Usage: DsAxess \"<script>\"");
				return 1;
			}
			if (!File.Exists(args[0]))
			{
				Console.WriteLine("ERROR: script not found: " + args[0]);
				return 1;
			}
			new Loader().Run(File.ReadAllLines(args[0]));
			return 0;
		}

		void Say(string text)
		{
			Console.WriteLine(text);
			log.AppendLine(text);
		}

		void Run(string[] lines)
		{
			// Labels are found anywhere in the script; the first of two equal labels wins.
			Dictionary<string, int> labels = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < lines.Length; i++)
			{
				string t = lines[i].Trim();
				if (t.StartsWith(":") && t.Length > 1 && !labels.ContainsKey(t.Substring(1).Trim()))
				{
					labels[t.Substring(1).Trim()] = i;
				}
			}
			vars["DSSearchHitCount"] = "0";

			int pc = 0;
			int steps = 0;
			while (pc < lines.Length)
			{
				if (++steps > MaxSteps)
				{
					Say("ERROR: script stopped after " + MaxSteps + " steps");
					return;
				}
				string line = Substitute(lines[pc]).Trim();
				pc++;
				if (line.Length == 0 || line.StartsWith("#") || line.StartsWith(":"))
				{
					continue;
				}
				bool quiet = line.StartsWith("@");
				if (quiet)
				{
					line = line.Substring(1).Trim();
				}
				List<string> w = SplitWords(line);
				if (w.Count == 0)
				{
					continue;
				}
				string cmd = w[0].ToLowerInvariant();
				if (echo && !quiet)
				{
					Say("> " + (cmd == "login" ? "login " + (w.Count > 1 ? w[1] : "") + " ****" : line));
				}
				try
				{
					switch (cmd)
					{
						case "exit":
							return;
						case "goto":
							if (w.Count < 2 || !labels.ContainsKey(w[1]))
							{
								Say("ERROR: no such label: " + (w.Count < 2 ? "" : w[1]));
							}
							else
							{
								pc = labels[w[1]] + 1;
							}
							break;
						case "if":
							if (w.Count != 5 || !w[4].Equals("then", StringComparison.OrdinalIgnoreCase))
							{
								Say("ERROR: usage: if <a> <op> <b> then");
							}
							else if (!Compare(w[1], w[2], w[3]))
							{
								pc++;           // the condition does not hold: skip the next line
							}
							break;
						default:
							Execute(cmd, w, line);
							break;
					}
				}
				catch (Exception e)
				{
					Say("ERROR: " + cmd + ": " + e.Message);
				}
			}
		}

		// Replaces %name% by the variable's value; unknown names stay as they are.
		string Substitute(string line)
		{
			return Regex.Replace(line, @"%([^%\s]+)%", m =>
				vars.ContainsKey(m.Groups[1].Value) ? vars[m.Groups[1].Value] : m.Value);
		}

		// Splits a line into words at blanks outside double quotes; "" inside quotes is one quote.
		static List<string> SplitWords(string line)
		{
			List<string> words = new List<string>();
			StringBuilder cur = new StringBuilder();
			bool inQuotes = false;
			bool hasWord = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (inQuotes)
				{
					if (c != '"')
					{
						cur.Append(c);
					}
					else if (i + 1 < line.Length && line[i + 1] == '"')
					{
						cur.Append('"');
						i++;
					}
					else
					{
						inQuotes = false;
					}
				}
				else if (c == '"')
				{
					inQuotes = true;
					hasWord = true;
				}
				else if (char.IsWhiteSpace(c))
				{
					if (hasWord)
					{
						words.Add(cur.ToString());
						cur.Length = 0;
						hasWord = false;
					}
				}
				else
				{
					cur.Append(c);
					hasWord = true;
				}
			}
			if (hasWord)
			{
				words.Add(cur.ToString());
			}
			return words;
		}

		static string Unquote(string value)
		{
			List<string> w = SplitWords(value);
			return (value.Trim().StartsWith("\"") && w.Count == 1) ? w[0] : value.Trim();
		}

		static bool Compare(string a, string op, string b)
		{
			double x, y;
			int c;
			if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				&& double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				c = x.CompareTo(y);
			}
			else
			{
				c = string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
			}
			switch (op)
			{
				case "==":
				case "=":
					return c == 0;
				case "!=":
				case "<>":
					return c != 0;
				case "<":
					return c < 0;
				case ">":
					return c > 0;
				case "<=":
					return c <= 0;
				case ">=":
					return c >= 0;
			}
			throw new ArgumentException("unknown operator " + op);
		}

		void Execute(string cmd, List<string> w, string line)
		{
			Match m;
			switch (cmd)
			{
				case "echo":
					string text = line.Substring(4).Trim();
					if (text.Equals("on", StringComparison.OrdinalIgnoreCase) || text.Equals("off", StringComparison.OrdinalIgnoreCase))
					{
						echo = text.Equals("on", StringComparison.OrdinalIgnoreCase);
					}
					else
					{
						Say(text);
					}
					return;
				case "cls":
					return;
				case "errordlg":
					return;
				case "setparam":
					m = Regex.Match(line, @"^\S+\s+(\S+)\s*(.*)$");
					if (!m.Success)
					{
						throw new ArgumentException("usage: setparam <name> <value>");
					}
					if (m.Groups[1].Value.Equals("server", StringComparison.OrdinalIgnoreCase))
					{
						OpenRepository(Unquote(m.Groups[2].Value));
					}
					return;
				case "login":
					if (repo == null)
					{
						throw new InvalidOperationException("no server set");
					}
					loggedIn = true;
					current = 1;
					Say("Logged in as " + (w.Count > 1 ? w[1] : "") + " on " + repo);
					return;
				case "logout":
					loggedIn = false;
					Say("Logged out");
					return;
				case "lcd":
					string dir = Resolve(Arg(w, 1));
					if (!Directory.Exists(dir))
					{
						throw new DirectoryNotFoundException("no such local directory: " + dir);
					}
					localDir = dir;
					Say("Local directory is " + localDir);
					return;
				case "let":
					m = Regex.Match(line, @"^\S+\s+([^\s=]+)\s*=\s*(.*)$");
					if (!m.Success)
					{
						throw new ArgumentException("usage: let <name> = <value>");
					}
					vars[m.Groups[1].Value] = Unquote(m.Groups[2].Value);
					return;
				case "writelog":
					string logFile = Resolve(Arg(w, 1));
					Say("Log written to " + logFile);
					File.WriteAllText(logFile, log.ToString(), Utf8);
					return;
			}

			// The rest talk to the server.
			if (repo == null || !loggedIn)
			{
				throw new InvalidOperationException(repo == null ? "no server set" : "not logged in");
			}
			switch (cmd)
			{
				case "cd":
					DsObject col = FindCollection(Arg(w, 1));
					current = col.N;
					Say("Current collection is " + col.Handle + " (" + col.Get("title") + ")");
					return;
				case "search":
					Search(w);
					return;
				case "mkdir":
					DsObject made = Create("Collection", Arg(w, 1));
					vars["DSHandle"] = made.N.ToString();
					Say("Created " + made.Handle + " (" + made.Get("title") + ") in Collection-" + current);
					return;
				case "put":
					Put(w);
					return;
				case "setprops":
					DsObject obj;
					if (!objects.TryGetValue(Arg(w, 1), out obj))
					{
						throw new ArgumentException("no such object: " + w[1]);
					}
					for (int i = 2; i < w.Count; i++)
					{
						int eq = w[i].IndexOf('=');
						if (eq <= 0 || w[i].Substring(0, eq).Equals("parent", StringComparison.OrdinalIgnoreCase))
						{
							Say("ERROR: setprops: bad property: " + w[i]);
							continue;
						}
						obj.Set(w[i].Substring(0, eq), w[i].Substring(eq + 1));
					}
					Save(obj);
					Say("Properties set on " + obj.Handle);
					return;
				case "tree":
					string output = null;
					foreach (string a in w)
					{
						if (a.StartsWith("-output=", StringComparison.OrdinalIgnoreCase))
						{
							output = Resolve(a.Substring(8));
						}
					}
					StringBuilder sb = new StringBuilder();
					Tree(objects["Collection-" + current], 0, sb);
					if (output == null)
					{
						Say(sb.ToString().TrimEnd());
					}
					else
					{
						File.WriteAllText(output, sb.ToString(), Utf8);
						Say("Tree of Collection-" + current + " written to " + output);
					}
					return;
			}
			throw new ArgumentException("unknown command");
		}

		static string Arg(List<string> w, int i)
		{
			if (i >= w.Count)
			{
				throw new ArgumentException("missing argument");
			}
			return w[i];
		}

		string Resolve(string path)
		{
			return Path.IsPathRooted(path) ? path : Path.Combine(localDir, path);
		}

		void OpenRepository(string folder)
		{
			repo = Path.GetFullPath(folder);
			Directory.CreateDirectory(repo);
			objects.Clear();
			foreach (string file in Directory.GetFiles(repo, "*.properties"))
			{
				Match m = ObjectFile.Match(Path.GetFileName(file));
				if (!m.Success)
				{
					continue;
				}
				DsObject o = new DsObject();
				o.Type = m.Groups[1].Value;
				o.N = int.Parse(m.Groups[2].Value);
				foreach (string l in File.ReadAllLines(file, Utf8))
				{
					int eq = l.IndexOf('=');
					if (eq > 0)
					{
						o.Props.Add(new KeyValuePair<string, string>(l.Substring(0, eq), l.Substring(eq + 1)));
					}
				}
				objects[o.Handle] = o;
			}
			if (objects.Count == 0)
			{
				DsObject root = new DsObject();
				root.Type = "Collection";
				root.N = 1;
				root.Set("title", "Collection-1");
				root.Set("parent", "");
				objects[root.Handle] = root;
				Save(root);
			}
			Say("Server is " + repo + " (" + objects.Count + " objects)");
		}

		void Save(DsObject o)
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> p in o.Props)
			{
				lines.Add(p.Key + "=" + p.Value);
			}
			File.WriteAllLines(Path.Combine(repo, o.Handle + ".properties"), lines, Utf8);
		}

		// A new object in the current collection, numbered after the largest N in the folder.
		DsObject Create(string type, string title)
		{
			int n = 0;
			foreach (string file in Directory.GetFiles(repo))
			{
				Match m = ObjectFile.Match(Path.GetFileName(file));
				if (m.Success)
				{
					n = Math.Max(n, int.Parse(m.Groups[2].Value));
				}
			}
			DsObject o = new DsObject();
			o.Type = type;
			o.N = n + 1;
			o.Set("title", title);
			o.Set("parent", "Collection-" + current);
			objects[o.Handle] = o;
			Save(o);
			return o;
		}

		// "cd" takes N, cN or Collection-N.
		DsObject FindCollection(string arg)
		{
			Match m = Regex.Match(arg.Trim(), @"^(?:Collection-|c)?(\d+)$", RegexOptions.IgnoreCase);
			DsObject col;
			if (!m.Success || !objects.TryGetValue("Collection-" + int.Parse(m.Groups[1].Value), out col))
			{
				throw new ArgumentException("no such collection: " + arg);
			}
			return col;
		}

		// search "<name>=<value>" [entity=<Type>] [max_hits=<n>]: the direct children of the
		// current collection whose property matches, case-insensitive.
		void Search(List<string> w)
		{
			string name = null, value = null, entity = null;
			int max = int.MaxValue;
			for (int i = 1; i < w.Count; i++)
			{
				int eq = w[i].IndexOf('=');
				if (eq <= 0)
				{
					throw new ArgumentException("bad search term: " + w[i]);
				}
				string k = w[i].Substring(0, eq), v = w[i].Substring(eq + 1);
				if (k.Equals("entity", StringComparison.OrdinalIgnoreCase))
				{
					entity = v;
				}
				else if (k.Equals("max_hits", StringComparison.OrdinalIgnoreCase))
				{
					max = int.Parse(v);
				}
				else
				{
					name = k;
					value = v;
				}
			}
			foreach (string k in new List<string>(vars.Keys))
			{
				if (k.StartsWith("DSSearchHit-", StringComparison.OrdinalIgnoreCase))
				{
					vars.Remove(k);     // no hit of an earlier search is left behind
				}
			}
			int hits = 0;
			foreach (DsObject o in Children(current))
			{
				if (hits < max
					&& (entity == null || o.Type.Equals(entity, StringComparison.OrdinalIgnoreCase))
					&& (name == null || o.Get(name).Equals(value, StringComparison.OrdinalIgnoreCase)))
				{
					hits++;
					vars["DSSearchHit-" + hits] = o.Handle;
					Say("Hit " + hits + ": " + o.Handle + " (" + o.Get("title") + ")");
				}
			}
			vars["DSSearchHitCount"] = hits.ToString();
			Say("Search found " + hits + " hit(s)");
		}

		// put "<file>" ["type=<T>"]: a new document in the current collection titled by the file name.
		void Put(List<string> w)
		{
			vars.Remove("DSHandle");        // a failed put must not leave the last handle for setprops
			string src = Resolve(Arg(w, 1));
			string type = "File";
			for (int i = 2; i < w.Count; i++)
			{
				if (w[i].StartsWith("type=", StringComparison.OrdinalIgnoreCase) && w[i].Length > 5)
				{
					type = w[i].Substring(5);
				}
				else
				{
					Say("ERROR: put: unknown option ignored: " + w[i]);
				}
			}
			if (!File.Exists(src))
			{
				throw new FileNotFoundException("no such local file: " + src);
			}
			DsObject o = Create(type, Path.GetFileName(src));
			File.Copy(src, Path.Combine(repo, o.Handle + ".content"), true);
			vars["DSHandle"] = o.N.ToString();
			Say("Put " + src + " as " + o.Handle + " in Collection-" + current);
		}

		List<DsObject> Children(int parent)
		{
			List<DsObject> list = new List<DsObject>();
			foreach (DsObject o in objects.Values)
			{
				if (o.Get("parent").Equals("Collection-" + parent, StringComparison.OrdinalIgnoreCase))
				{
					list.Add(o);
				}
			}
			list.Sort((a, b) => a.N.CompareTo(b.N));
			return list;
		}

		// The collection itself, then every collection below it depth-first, two spaces a level.
		void Tree(DsObject col, int depth, StringBuilder sb)
		{
			sb.Append(' ', depth * 2).Append(col.Get("title")).Append(" (").Append(col.Handle).Append(")\n");
			foreach (DsObject child in Children(col.N))
			{
				if (child.Type.Equals("Collection", StringComparison.OrdinalIgnoreCase))
				{
					Tree(child, depth + 1, sb);
				}
			}
		}
	}
}
