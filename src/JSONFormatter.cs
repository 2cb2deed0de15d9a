/*
 * Walks the input one character at a time and collects it in a line buffer. The buffer goes to an
 * IndentWriter at each line break, and the writer keeps the indent depth from one line to the
 * next. Whitespace outside strings is dropped, so the input's own layout has no effect on the
 * output.
 */
using System.Text;

/// <summary>
/// Pretty-prints JSON for the debug view: a new indented line after '{', '[' and ',', one level
/// less before '}' and ']'. Quoted strings are passed through as they are.
/// </summary>
public class JSONFormatter
{
    StringWalker _walker;
    IndentWriter _writer = new IndentWriter();
    StringBuilder _line = new StringBuilder();

    public JSONFormatter(string json)
    {
        _walker = new StringWalker(json);
    }

    public string Format()
    {
        bool quoted = false;
        while (_walker.MoveNext())
        {
            char c = _walker.CharAtIndex();
            if (quoted)
            {
                _line.Append(c);
                // After a backslash, the next character is copied without being checked, so an
                // escaped quote does not end the string.
                if (c == '\\' && _walker.MoveNext())
                {
                    _line.Append(_walker.CharAtIndex());
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                continue;
            }

            switch (c)
            {
                case '"':
                    quoted = true;
                    _line.Append(c);
                    break;
                case '{':
                case '[':
                    _line.Append(c);
                    WriteLine();
                    _writer.Indent();
                    break;
                case '}':
                case ']':
                    // The buffer is flushed before outdenting, so a closer starts a new line at
                    // the outer level: "[1]" gives "[", then "1" one level in, then "]".
                    WriteLine();
                    _writer.UnIndent();
                    _line.Append(c);
                    break;
                case ',':
                    _line.Append(c);
                    WriteLine();
                    break;
                default:
                    if (!char.IsWhiteSpace(c))
                    {
                        _line.Append(c);
                    }
                    break;
            }
        }
        WriteLine();
        return _writer.ToString();
    }

    void WriteLine()
    {
        // An empty buffer is skipped, so "{}" gives only "{" and "}", with no blank line between
        // them.
        if (_line.Length > 0)
        {
            _writer.WriteLine(_line.ToString());
            _line.Length = 0;
        }
    }
}
