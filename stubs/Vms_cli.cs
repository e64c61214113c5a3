// Stand-in for the server's command line library (Oris.Vms_cli, Oris.Xml_node): parses a line of
// slash qualifiers such as /DEV=X/TRAFO=(SCALE=(1,1),ANGLE=90)/CENT into a tree, changes it and
// writes it back in the same syntax. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oris
{
	/// <summary>A qualifier, keyword or value: NAME, NAME=VALUE or NAME=(list of nodes).</summary>
	public class Xml_node
	{
		public string name;
		public string value;
		/// <summary>The parenthesised list, null when there is none.</summary>
		public List<Xml_node> children;

		public Xml_node get_child(string p_name)
		{
			return children == null ? null : children.Find(c => String.Equals(c.name, p_name, StringComparison.OrdinalIgnoreCase));
		}

		public Xml_node add_child(string p_name, string p_value)
		{
			if (children == null) children = new List<Xml_node>();
			var node = new Xml_node { name = p_name, value = p_value };
			children.Add(node);
			return node;
		}

		/// <summary>Gives the child a new value in its place, or adds it.</summary>
		public Xml_node set_child(string p_name, string p_value)
		{
			var node = get_child(p_name);
			if (node == null) return add_child(p_name, p_value);
			node.value = p_value;
			node.children = null;
			return node;
		}

		public override string ToString()
		{
			if (children != null) return name + "=(" + String.Join(",", children) + ")";
			return value == null ? name : name + "=" + value;
		}
	}

	public class Vms_cli
	{
		private const int k_present = 1;
		private const int k_defaulted = 261401;
		private Xml_node m_root = new Xml_node();

		public void parse_cli_line(string p_line)
		{
			m_root = new Xml_node();
			string line = p_line ?? "";
			int pos = 0;
			while ((pos = line.IndexOf('/', pos)) >= 0)
			{
				pos++;
				m_root.children = m_root.children ?? new List<Xml_node>();
				m_root.children.Add(parse_item(line, ref pos));
			}
		}

		private static Xml_node parse_item(string p_line, ref int p_pos)
		{
			var node = new Xml_node { name = parse_atom(p_line, ref p_pos, "/,)=(") };
			if (p_pos >= p_line.Length || p_line[p_pos] != '=') return node;
			p_pos++;
			if (p_pos < p_line.Length && p_line[p_pos] == '(')
			{
				node.children = new List<Xml_node>();
				while (++p_pos < p_line.Length)
				{
					node.children.Add(parse_item(p_line, ref p_pos));
					if (p_pos >= p_line.Length || p_line[p_pos] != ',') break;
				}
				if (p_pos < p_line.Length && p_line[p_pos] == ')') p_pos++;
			}
			else
			{
				node.value = parse_atom(p_line, ref p_pos, "/,)");
			}
			return node;
		}

		/// <summary>A quoted string, quotes kept, or the text up to one of the stop characters.</summary>
		private static string parse_atom(string p_line, ref int p_pos, string p_stop)
		{
			int start = p_pos;
			while (p_pos < p_line.Length && p_stop.IndexOf(p_line[p_pos]) < 0)
			{
				if (p_line[p_pos] == '"')
				{
					int end = p_line.IndexOf('"', p_pos + 1);
					p_pos = end < 0 ? p_line.Length : end + 1;
				}
				else p_pos++;
			}
			return p_line.Substring(start, p_pos - start).Trim();
		}

		/// <summary>261401 when the line does not give the qualifier (or, for "NAME.VALUE", that value of it).</summary>
		public int present(string p_name)
		{
			string[] parts = p_name.Split('.');
			var node = m_root.get_child(parts[0]);
			if (node == null) return k_defaulted;
			if (parts.Length > 1 && !String.Equals(node.value, parts[1], StringComparison.OrdinalIgnoreCase) && node.get_child(parts[1]) == null)
				return k_defaulted;
			return k_present;
		}

		public Xml_node set_qualifier(string p_name, string p_value = null)
		{
			return m_root.set_child(p_name, p_value);
		}

		/// <summary>The qualifier's node, added when the line has none.</summary>
		public Xml_node get_qualifier(string p_name)
		{
			return m_root.get_child(p_name) ?? m_root.add_child(p_name, null);
		}

		public void delete_qualifier(string p_name)
		{
			if (m_root.children != null) m_root.children.RemoveAll(c => String.Equals(c.name, p_name, StringComparison.OrdinalIgnoreCase));
		}

		public string build_cli_line()
		{
			return m_root.children == null ? "" : String.Concat(m_root.children.Select(c => "/" + c));
		}

		public static Xml_node add_to_qualifier(Xml_node p_node, string p_keyword)
		{
			return p_node.set_child(p_keyword, null);
		}

		public static Xml_node add_to_qualifier(Xml_node p_node, string p_key, string p_value)
		{
			return p_node.set_child(p_key, p_value);
		}

		public static Xml_node add_to_qualifier(Xml_node p_node, string p_sub_qualifier, string p_key, string p_value)
		{
			var sub_node = p_node.get_child(p_sub_qualifier) ?? p_node.add_child(p_sub_qualifier, null);
			return sub_node.set_child(p_key, p_value);
		}

		public static Xml_node add_to_qualifier(Xml_node p_node, string p_key, string[] p_values)
		{
			var node = p_node.set_child(p_key, null);
			foreach (string value in p_values) node.add_child(value, null);
			return node;
		}
	}
}
