// Stand-in for the lightweight XMLParser/XMLNode/XMLNodeList (Unify wiki style), built over System.Xml.
using System.Collections;
using System.Xml;

/// <summary>An element: "_text" holds its text, "@name" its attributes, and each child tag name an XMLNodeList.</summary>
public class XMLNode : Hashtable
{
    /// <summary>Follows a path such as "Model>0>Leaders>0>Entry"; null when any step is missing.</summary>
    public object GetObject(string path)
    {
        object current = this;
        foreach (string bit in path.Split('>'))
        {
            XMLNodeList list = current as XMLNodeList;
            XMLNode node = current as XMLNode;
            int index;
            if (list != null && int.TryParse(bit, out index))
                current = index >= 0 && index < list.Count ? list[index] : null;
            else if (node != null)
                current = node[bit];
            else
                return null;
            if (current == null) return null;
        }
        return current;
    }

    public XMLNodeList GetNodeList(string path) { return GetObject(path) as XMLNodeList; }

    public string GetValue(string path) { return GetObject(path) as string; }
}

public class XMLNodeList : ArrayList
{
}

public class XMLParser
{
    /// <summary>Returns a node holding the document element under its tag name, or null for malformed XML.</summary>
    public XMLNode Parse(string content)
    {
        XmlDocument doc = new XmlDocument();
        try
        {
            doc.LoadXml(content);
        }
        catch (XmlException)
        {
            return null;
        }
        XMLNode root = new XMLNode();
        root["_text"] = string.Empty;
        AddChild(root, doc.DocumentElement);
        return root;
    }

    static void AddChild(XMLNode parent, XmlElement element)
    {
        XMLNode node = new XMLNode();
        System.Text.StringBuilder text = new System.Text.StringBuilder();
        foreach (XmlAttribute a in element.Attributes) node["@" + a.Name] = a.Value;
        foreach (XmlNode child in element.ChildNodes)
        {
            if (child is XmlElement) AddChild(node, (XmlElement)child);
            else if (child is XmlText || child is XmlCDataSection) text.Append(child.Value);
        }
        node["_text"] = text.ToString();
        XMLNodeList list = parent[element.Name] as XMLNodeList;
        if (list == null)
        {
            list = new XMLNodeList();
            parent[element.Name] = list;
        }
        list.Add(node);
    }
}
