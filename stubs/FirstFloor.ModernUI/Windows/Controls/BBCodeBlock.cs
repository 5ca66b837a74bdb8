// Stand-in for ModernUI for WPF: FirstFloor.ModernUI.Windows.Controls.BBCodeBlock.
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Windows.Controls
{
    /// <summary>
    /// A TextBlock that shows BBCode text. The tags read are the ones the callers write:
    /// [size=N]...[/size] and [color=#rrggbb or name]...[/color].
    /// </summary>
    public class BBCodeBlock : TextBlock
    {
        /// <summary>
        /// Only size and color tags are matched; other tags such as [b] or [url], which the
        /// library's BBCodeBlock formats, stay as plain text here.
        /// </summary>
        private static readonly Regex TagPattern = new Regex(@"\[(/?)(size|color)(?:=([^\]]*))?\]", RegexOptions.IgnoreCase);
        private string _bbCode;

        public BBCodeBlock()
        {
            TextWrapping = TextWrapping.Wrap;
        }

        public string BBCode
        {
            get { return _bbCode; }
            set
            {
                _bbCode = value;
                Inlines.Clear();
                var open = new Stack<InlineCollection>();
                open.Push(Inlines);
                int pos = 0;
                foreach (Match m in TagPattern.Matches(value ?? ""))
                {
                    if (m.Index > pos) open.Peek().Add(new Run(value.Substring(pos, m.Index - pos)));
                    pos = m.Index + m.Length;
                    if (m.Groups[1].Value == "/")
                    {
                        if (open.Count > 1) open.Pop();
                        continue;
                    }
                    var span = new Span();
                    if (m.Groups[2].Value.ToLower() == "size")
                        span.FontSize = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
                    else
                        span.Foreground = (Brush)new BrushConverter().ConvertFromInvariantString(m.Groups[3].Value);
                    open.Peek().Add(span);
                    open.Push(span.Inlines);
                }
                if (value != null && pos < value.Length) open.Peek().Add(new Run(value.Substring(pos)));
            }
        }
    }
}
