/*
 * Builds multi-line text in which each line is prefixed by four spaces per indent level. ToString
 * returns everything written so far.
 */
using UnityEngine;
using System.Linq;
using System.Text;


public class IndentWriter
{
    StringBuilder _sb = new StringBuilder();
    int _indent = 0;

    public IndentWriter()
    {
    }

    public void Indent()
    {
        _indent++;
    }

    public void UnIndent()
    {
        // Extra UnIndent calls are ignored, so the level never drops below zero.
        if (_indent > 0)
        {
            _indent--;
        }
    }

    public void WriteLine(string line)
    {
        _sb.AppendLine(CreateIndent() + line);
    }

    string CreateIndent()
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < _indent; i++)
        {
            sb.Append("    ");
        }
        return sb.ToString();
    }

    public override string ToString()
    {
        return _sb.ToString();
    }
}
