// Stands in for the MariGold.HtmlParser package, which no registry here serves: the walk over the nodes of an
// HTML text that the onboarding reads an attribute with, handed to the HtmlAgilityPack parser.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MariGold.HtmlParser
{
    /// <summary>
    /// Walks the nodes of an HTML text in document order.
    /// </summary>
    public class HtmlTextParser
    {
        private readonly List<HtmlAgilityPack.HtmlNode> m_Nodes;
        private int m_Position = -1;

        public HtmlTextParser(string html)
        {
            var document = new HtmlAgilityPack.HtmlDocument();
            document.LoadHtml(html);
            m_Nodes = document.DocumentNode.Descendants().Where(node => node.NodeType != HtmlAgilityPack.HtmlNodeType.Text).ToList();
        }

        /// <summary>
        /// The node the walk stands on; null before the first node is found and after the last.
        /// </summary>
        public HtmlNode Current { get; private set; }

        /// <summary>
        /// Moves to the first node with the tag, e.g. "div" or "!DOCTYPE html"; false when there is none.
        /// </summary>
        public bool FindFirst(string tag)
        {
            m_Position = m_Nodes.FindIndex(node => string.Equals(node.Name, tag, StringComparison.OrdinalIgnoreCase)
                || (node.NodeType == HtmlAgilityPack.HtmlNodeType.Comment && node.OuterHtml.StartsWith("<" + tag, StringComparison.OrdinalIgnoreCase)));
            return Move();
        }

        /// <summary>
        /// Moves to the next node; false at the end of the text.
        /// </summary>
        public bool Traverse()
        {
            m_Position = m_Position < 0 ? m_Nodes.Count : m_Position + 1;
            return Move();
        }

        private bool Move()
        {
            bool found = m_Position >= 0 && m_Position < m_Nodes.Count;
            Current = found ? new HtmlNode(m_Nodes[m_Position]) : null;
            return found;
        }
    }

    /// <summary>
    /// An element or other node with its attributes.
    /// </summary>
    public class HtmlNode
    {
        internal HtmlNode(HtmlAgilityPack.HtmlNode node)
        {
            Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var attribute in node.Attributes)
            {
                Attributes[attribute.Name] = attribute.Value;
            }
        }

        public IDictionary<string, string> Attributes { get; private set; }
    }
}
