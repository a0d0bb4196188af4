// Stand-in for RageSvgIn (RageSpline's SVG importer): ImportData parses the SVG text and makes, under this object, one child with a RageSpline for every subpath of its path, rect, circle, ellipse, line, polyline and polygon elements (through g, svg, a and use), in document order, each later piece a little nearer the camera (lower z). Group and element transforms are baked into the points, y is turned up. Fill and stroke come from attributes, class rules of style elements and the style attribute (colours, opacity, gradients by their first and last stops); clip paths, masks and text are not read. Returns false when the text is not an SVG document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

public class RageSvgIn : MonoBehaviour
{
    public float AntialiasWidth;
    public bool CreateHoles = true;
    public int MinVertexDensity = 2;
    public int MaxVertexDensity = 8;
    public bool SkipMeshRefresh;

    const float PieceZStep = 0.01f;
    const float Kappa = 0.5522848f;

    class Node
    {
        public Vector2 p;
        public Vector2? cin, cout;
        public Node(Vector2 p) { this.p = p; }
    }

    class SubPath
    {
        public List<Node> nodes = new List<Node>();
        public bool closed;
    }

    class Style
    {
        public string fill = "#000000";
        public string stroke = "none";
        public float strokeWidth = 1f;
        public float opacity = 1f, fillOpacity = 1f, strokeOpacity = 1f;

        public Style Inherit()
        {
            var s = (Style)MemberwiseClone();
            return s;
        }
    }

    struct Matrix
    {
        public float a, b, c, d, e, f;
        public static readonly Matrix Identity = new Matrix { a = 1, d = 1 };
        public Vector2 Apply(Vector2 p) { return new Vector2(a * p.x + c * p.y + e, b * p.x + d * p.y + f); }
        public static Matrix operator *(Matrix m, Matrix n)
        {
            return new Matrix
            {
                a = m.a * n.a + m.c * n.b, b = m.b * n.a + m.d * n.b,
                c = m.a * n.c + m.c * n.d, d = m.b * n.c + m.d * n.d,
                e = m.a * n.e + m.c * n.f + m.e, f = m.b * n.e + m.d * n.f + m.f
            };
        }
        public float Scale { get { return Mathf.Sqrt(Mathf.Abs(a * d - b * c)); } }
    }

    readonly Dictionary<string, XmlElement> m_ById = new Dictionary<string, XmlElement>();
    readonly Dictionary<string, List<Color>> m_GradientStops = new Dictionary<string, List<Color>>();
    readonly Dictionary<string, string> m_ClassRules = new Dictionary<string, string>();
    int m_PieceCount;

    public bool ImportData(ref string svgData)
    {
        XmlDocument document = new XmlDocument();
        try
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(svgData ?? string.Empty), settings))
                document.Load(reader);
        }
        catch (XmlException exception)
        {
            Debug.LogWarning("RageSvgIn: the file is not well-formed XML - " + exception.Message);
            return false;
        }
        XmlElement root = document.DocumentElement;
        if (root == null || root.LocalName != "svg")
        {
            Debug.LogWarning("RageSvgIn: the document has no svg root element");
            return false;
        }

        m_ById.Clear();
        m_GradientStops.Clear();
        m_ClassRules.Clear();
        m_PieceCount = 0;
        foreach (XmlNode node in document.GetElementsByTagName("*"))
        {
            var element = node as XmlElement;
            if (element == null) continue;
            string id = element.GetAttribute("id");
            if (!string.IsNullOrEmpty(id) && !m_ById.ContainsKey(id)) m_ById[id] = element;
        }
        foreach (XmlNode node in document.GetElementsByTagName("*"))
        {
            if (node is XmlElement styleElement && styleElement.LocalName == "style") ReadClassRules(styleElement.InnerText);
        }
        foreach (var pair in m_ById)
        {
            if (pair.Value.LocalName == "linearGradient" || pair.Value.LocalName == "radialGradient")
                m_GradientStops[pair.Key] = ReadStops(pair.Value, 0);
        }

        Walk(root, new Style(), Matrix.Identity, 0);
        return true;
    }

    void Walk(XmlElement element, Style parentStyle, Matrix parentMatrix, int depth)
    {
        if (depth > 64) return;
        switch (element.LocalName)
        {
            case "defs": case "clipPath": case "mask": case "symbol": case "pattern": case "marker":
            case "linearGradient": case "radialGradient": case "style": case "title": case "desc":
            case "metadata": case "text": case "image":
                return;
        }
        Style style = ReadStyle(element, parentStyle, m_ClassRules);
        if (Attr(element, "display") == "none" || Attr(element, "visibility") == "hidden") return;
        Matrix matrix = parentMatrix * ParseTransform(element.GetAttribute("transform"));

        switch (element.LocalName)
        {
            case "svg":
                if (depth > 0) matrix = matrix * Translate(Length(element, "x"), Length(element, "y"));
                WalkChildren(element, style, matrix, depth);
                break;
            case "g": case "a": case "switch":
                WalkChildren(element, style, matrix, depth);
                break;
            case "use":
                string href = element.GetAttribute("href");
                if (string.IsNullOrEmpty(href)) href = element.GetAttribute("href", "http://www.w3.org/1999/xlink");
                if (href != null && href.StartsWith("#") && m_ById.TryGetValue(href.Substring(1), out var target) && target != element)
                    Walk(target, style, matrix * Translate(Length(element, "x"), Length(element, "y")), depth + 1);
                break;
            case "path":
                foreach (var sub in ParsePath(element.GetAttribute("d"))) AddPiece(sub, style, matrix);
                break;
            case "rect":
                AddPiece(Rect(Length(element, "x"), Length(element, "y"), Length(element, "width"), Length(element, "height"), element), style, matrix);
                break;
            case "circle":
                float r = Length(element, "r");
                AddPiece(Ellipse(Length(element, "cx"), Length(element, "cy"), r, r), style, matrix);
                break;
            case "ellipse":
                AddPiece(Ellipse(Length(element, "cx"), Length(element, "cy"), Length(element, "rx"), Length(element, "ry")), style, matrix);
                break;
            case "line":
                var line = new SubPath();
                line.nodes.Add(new Node(new Vector2(Length(element, "x1"), Length(element, "y1"))));
                line.nodes.Add(new Node(new Vector2(Length(element, "x2"), Length(element, "y2"))));
                AddPiece(line, style, matrix);
                break;
            case "polyline": case "polygon":
                var poly = new SubPath { closed = element.LocalName == "polygon" };
                var numbers = Numbers(element.GetAttribute("points"));
                for (int i = 0; i + 1 < numbers.Count; i += 2) poly.nodes.Add(new Node(new Vector2(numbers[i], numbers[i + 1])));
                AddPiece(poly, style, matrix);
                break;
        }
    }

    void WalkChildren(XmlElement element, Style style, Matrix matrix, int depth)
    {
        foreach (XmlNode child in element.ChildNodes)
        {
            if (child is XmlElement childElement) Walk(childElement, style, matrix, depth + 1);
        }
    }

    void AddPiece(SubPath sub, Style style, Matrix matrix)
    {
        if (sub == null || sub.nodes.Count < 2) return;
        // A closing point on the start point is merged into it.
        if (sub.nodes.Count > 2 && (sub.nodes[sub.nodes.Count - 1].p - sub.nodes[0].p).sqrMagnitude < 1e-12f)
        {
            sub.nodes[0].cin = sub.nodes[sub.nodes.Count - 1].cin;
            sub.nodes.RemoveAt(sub.nodes.Count - 1);
            sub.closed = true;
        }

        var points = new RageSplinePoint[sub.nodes.Count];
        bool curved = false;
        for (int i = 0; i < sub.nodes.Count; i++)
        {
            Node node = sub.nodes[i];
            Vector3 p = Flip(matrix.Apply(node.p));
            Vector3 inCtrl = node.cin.HasValue ? Flip(matrix.Apply(node.cin.Value)) - p : Vector3.zero;
            Vector3 outCtrl = node.cout.HasValue ? Flip(matrix.Apply(node.cout.Value)) - p : Vector3.zero;
            if (inCtrl.sqrMagnitude < 1e-14f) inCtrl = Vector3.zero;
            if (outCtrl.sqrMagnitude < 1e-14f) outCtrl = Vector3.zero;
            curved |= inCtrl != Vector3.zero || outCtrl != Vector3.zero;
            bool natural = inCtrl != Vector3.zero && outCtrl != Vector3.zero && (inCtrl.normalized + outCtrl.normalized).sqrMagnitude < 1e-4f;
            points[i] = new RageSplinePoint(p, inCtrl, outCtrl, 1f, natural);
        }

        var piece = new GameObject("SvgPiece" + m_PieceCount);
        piece.transform.SetParent(transform, false);
        piece.transform.localPosition = new Vector3(0f, 0f, -PieceZStep * m_PieceCount);
        m_PieceCount++;
        var spline = piece.AddComponent<RageSpline>();
        bool filled = TryPaint(style.fill, style.fillOpacity * style.opacity, out Color fill1, out Color fill2, out bool gradient);
        // An open path stays open, unless it is filled (its fill closes it).
        spline.spline = new RageCurve { points = points, open = !sub.closed && !filled };
        spline.styleLocalVertexCount = true;
        spline.SetVertexCount(curved ? points.Length * Mathf.Clamp(8, Mathf.Max(1, MinVertexDensity), Mathf.Max(1, MaxVertexDensity)) : points.Length);

        if (filled)
        {
            spline.SetFill(gradient ? RageSpline.Fill.Gradient : RageSpline.Fill.Solid);
            spline.SetFillColor1(fill1);
            spline.SetFillColor2(fill2);
        }
        else
        {
            spline.SetFill(RageSpline.Fill.Hollow);
            spline.SetFillColor1(Color.clear);
            spline.SetFillColor2(Color.clear);
        }

        if (style.strokeWidth > 0f && TryPaint(style.stroke, style.strokeOpacity * style.opacity, out Color stroke1, out Color stroke2, out bool _))
        {
            spline.SetOutline(sub.closed ? RageSpline.Outline.Loop : RageSpline.Outline.Free);
            spline.outlineWidth = style.strokeWidth * matrix.Scale;
            spline.outlineColor1 = stroke1;
            spline.outlineColor2 = stroke2;
        }
        else
        {
            spline.SetOutline(RageSpline.Outline.None);
            spline.outlineWidth = 0f;
        }

        if (!SkipMeshRefresh) spline.RefreshMesh();
    }

    static Vector3 Flip(Vector2 p) { return new Vector3(p.x, -p.y, 0f); }

    bool TryPaint(string paint, float alpha, out Color color1, out Color color2, out bool gradient)
    {
        color1 = color2 = Color.clear;
        gradient = false;
        if (string.IsNullOrEmpty(paint)) return false;
        paint = paint.Trim();
        if (paint == "none" || paint == "transparent") return false;
        if (paint.StartsWith("url("))
        {
            int hash = paint.IndexOf('#'), close = paint.IndexOf(')');
            if (hash < 0 || close < hash) return false;
            string id = paint.Substring(hash + 1, close - hash - 1).Trim().Trim('\'', '"');
            if (!m_GradientStops.TryGetValue(id, out var stops) || stops.Count == 0) return false;
            color1 = stops[0];
            color2 = stops[stops.Count - 1];
            color1.a *= alpha;
            color2.a *= alpha;
            gradient = true;
            return true;
        }
        if (!TryParseColor(paint, out color1)) color1 = Color.black;
        color1.a *= alpha;
        color2 = color1;
        return true;
    }

    List<Color> ReadStops(XmlElement gradient, int depth)
    {
        var stops = new List<Color>();
        foreach (XmlNode child in gradient.ChildNodes)
        {
            var stop = child as XmlElement;
            if (stop == null || stop.LocalName != "stop") continue;
            var props = Properties(stop);
            props.TryGetValue("stop-color", out string colorText);
            if (!TryParseColor(colorText ?? "black", out Color color)) color = Color.black;
            if (props.TryGetValue("stop-opacity", out string opacityText)) color.a *= Number(opacityText, 1f);
            stops.Add(color);
        }
        if (stops.Count == 0 && depth < 8)
        {
            string href = gradient.GetAttribute("href");
            if (string.IsNullOrEmpty(href)) href = gradient.GetAttribute("href", "http://www.w3.org/1999/xlink");
            if (href != null && href.StartsWith("#") && m_ById.TryGetValue(href.Substring(1), out var target))
                stops = ReadStops(target, depth + 1);
        }
        return stops;
    }

    static Style ReadStyle(XmlElement element, Style parent, Dictionary<string, string> classRules)
    {
        var style = parent.Inherit();
        style.opacity = parent.opacity;
        var props = Properties(element, classRules);
        if (props.TryGetValue("fill", out string fill)) style.fill = fill;
        if (props.TryGetValue("stroke", out string stroke)) style.stroke = stroke;
        if (props.TryGetValue("stroke-width", out string width)) style.strokeWidth = Number(width, 1f);
        if (props.TryGetValue("opacity", out string opacity)) style.opacity *= Mathf.Clamp01(Number(opacity, 1f));
        if (props.TryGetValue("fill-opacity", out string fillOpacity)) style.fillOpacity = Mathf.Clamp01(Number(fillOpacity, 1f));
        if (props.TryGetValue("stroke-opacity", out string strokeOpacity)) style.strokeOpacity = Mathf.Clamp01(Number(strokeOpacity, 1f));
        return style;
    }

    /// <summary>Presentation attributes, overridden by the element's class rules, then by the style attribute's declarations.</summary>
    static Dictionary<string, string> Properties(XmlElement element, Dictionary<string, string> classRules = null)
    {
        var props = new Dictionary<string, string>();
        foreach (XmlAttribute attribute in element.Attributes) props[attribute.LocalName] = attribute.Value.Trim();
        if (classRules != null)
        {
            foreach (string name in element.GetAttribute("class").Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                if (classRules.TryGetValue(name, out string rule)) AddDeclarations(props, rule);
            }
        }
        AddDeclarations(props, element.GetAttribute("style"));
        return props;
    }

    static void AddDeclarations(Dictionary<string, string> props, string declarations)
    {
        if (string.IsNullOrEmpty(declarations)) return;
        foreach (string declaration in declarations.Split(';'))
        {
            int colon = declaration.IndexOf(':');
            if (colon <= 0) continue;
            props[declaration.Substring(0, colon).Trim()] = declaration.Substring(colon + 1).Trim();
        }
    }

    /// <summary>Rules of a style element whose selectors are classes (".a, .b { fill: red }"); other selectors are skipped.</summary>
    void ReadClassRules(string css)
    {
        if (string.IsNullOrEmpty(css)) return;
        for (int start = css.IndexOf("/*"); start >= 0; start = css.IndexOf("/*"))
        {
            int end = css.IndexOf("*/", start + 2);
            css = end < 0 ? css.Substring(0, start) : css.Remove(start, end + 2 - start);
        }
        int i = 0;
        while (i < css.Length)
        {
            int open = css.IndexOf('{', i), close = open < 0 ? -1 : css.IndexOf('}', open);
            if (open < 0 || close < 0) break;
            string body = css.Substring(open + 1, close - open - 1);
            foreach (string selector in css.Substring(i, open - i).Split(','))
            {
                string name = selector.Trim();
                if (name.Length < 2 || name[0] != '.' || name.IndexOfAny(new[] { ' ', '>', ':', '#', '[' }) >= 0) continue;
                name = name.Substring(1);
                m_ClassRules[name] = m_ClassRules.TryGetValue(name, out string earlier) ? earlier + ";" + body : body;
            }
            i = close + 1;
        }
    }

    static string Attr(XmlElement element, string name)
    {
        Properties(element).TryGetValue(name, out string value);
        return value;
    }

    static readonly Dictionary<string, string> s_Named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "black", "#000000" }, { "white", "#ffffff" }, { "red", "#ff0000" }, { "green", "#008000" }, { "blue", "#0000ff" },
        { "yellow", "#ffff00" }, { "cyan", "#00ffff" }, { "aqua", "#00ffff" }, { "magenta", "#ff00ff" }, { "fuchsia", "#ff00ff" },
        { "gray", "#808080" }, { "grey", "#808080" }, { "silver", "#c0c0c0" }, { "maroon", "#800000" }, { "olive", "#808000" },
        { "lime", "#00ff00" }, { "navy", "#000080" }, { "purple", "#800080" }, { "teal", "#008080" }, { "orange", "#ffa500" },
        { "pink", "#ffc0cb" }, { "brown", "#a52a2a" }, { "gold", "#ffd700" }, { "darkgray", "#a9a9a9" }, { "lightgray", "#d3d3d3" },
    };

    static bool TryParseColor(string text, out Color color)
    {
        color = Color.black;
        if (string.IsNullOrEmpty(text)) return false;
        text = text.Trim();
        if (s_Named.TryGetValue(text, out string hex)) text = hex;
        if (text.StartsWith("#"))
        {
            string h = text.Substring(1);
            if (h.Length == 3 || h.Length == 4)
            {
                var expanded = new System.Text.StringBuilder();
                foreach (char ch in h) expanded.Append(ch).Append(ch);
                h = expanded.ToString();
            }
            if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value)) return false;
            if (h.Length == 6) value = (value << 8) | 0xff;
            color = new Color(((value >> 24) & 0xff) / 255f, ((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f);
            return true;
        }
        if (text.StartsWith("rgb"))
        {
            int open = text.IndexOf('('), close = text.IndexOf(')');
            if (open < 0 || close < open) return false;
            string[] parts = text.Substring(open + 1, close - open - 1).Split(new[] { ',', ' ', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3) return false;
            float Channel(string part) { return part.EndsWith("%") ? Number(part, 0f) / 100f : Number(part, 0f) / 255f; }
            color = new Color(Mathf.Clamp01(Channel(parts[0])), Mathf.Clamp01(Channel(parts[1])), Mathf.Clamp01(Channel(parts[2])), parts.Length > 3 ? Mathf.Clamp01(parts[3].EndsWith("%") ? Number(parts[3], 100f) / 100f : Number(parts[3], 1f)) : 1f);
            return true;
        }
        return false;
    }

    static float Number(string text, float fallback)
    {
        if (string.IsNullOrEmpty(text)) return fallback;
        int end = 0;
        while (end < text.Length && (char.IsDigit(text[end]) || "+-.eE".IndexOf(text[end]) >= 0))
        {
            // An 'e' counts only as an exponent, not as the start of a unit like "em".
            if ((text[end] == 'e' || text[end] == 'E') && (end + 1 >= text.Length || !(char.IsDigit(text[end + 1]) || text[end + 1] == '-' || text[end + 1] == '+'))) break;
            end++;
        }
        return float.TryParse(text.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : fallback;
    }

    static float Length(XmlElement element, string name) { return Number(element.GetAttribute(name), 0f); }

    static List<float> Numbers(string text)
    {
        var result = new List<float>();
        if (string.IsNullOrEmpty(text)) return result;
        int i = 0;
        while (TryReadNumber(text, ref i, out float value)) result.Add(value);
        return result;
    }

    static void SkipSeparators(string s, ref int i)
    {
        while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
    }

    static bool TryReadNumber(string s, ref int i, out float value)
    {
        value = 0f;
        SkipSeparators(s, ref i);
        int start = i;
        if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
        bool digits = false, dot = false;
        while (i < s.Length)
        {
            char ch = s[i];
            if (char.IsDigit(ch)) { digits = true; i++; }
            else if (ch == '.' && !dot) { dot = true; i++; }
            else break;
        }
        if (!digits) { i = start; return false; }
        if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
        {
            int save = i;
            i++;
            if (i < s.Length && (s[i] == '+' || s[i] == '-')) i++;
            if (i < s.Length && char.IsDigit(s[i])) { while (i < s.Length && char.IsDigit(s[i])) i++; }
            else i = save;
        }
        return float.TryParse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    static bool TryReadFlag(string s, ref int i, out bool flag)
    {
        flag = false;
        SkipSeparators(s, ref i);
        if (i < s.Length && (s[i] == '0' || s[i] == '1')) { flag = s[i] == '1'; i++; return true; }
        return false;
    }

    static Matrix Translate(float x, float y) { var m = Matrix.Identity; m.e = x; m.f = y; return m; }

    static Matrix ParseTransform(string text)
    {
        Matrix result = Matrix.Identity;
        if (string.IsNullOrEmpty(text)) return result;
        int i = 0;
        while (i < text.Length)
        {
            while (i < text.Length && (char.IsWhiteSpace(text[i]) || text[i] == ',')) i++;
            int nameStart = i;
            while (i < text.Length && char.IsLetter(text[i])) i++;
            string name = text.Substring(nameStart, i - nameStart);
            int open = text.IndexOf('(', i), close = open < 0 ? -1 : text.IndexOf(')', open);
            if (name.Length == 0 || open < 0 || close < 0) break;
            var v = Numbers(text.Substring(open + 1, close - open - 1));
            i = close + 1;
            Matrix m = Matrix.Identity;
            switch (name)
            {
                case "matrix":
                    if (v.Count >= 6) m = new Matrix { a = v[0], b = v[1], c = v[2], d = v[3], e = v[4], f = v[5] };
                    break;
                case "translate":
                    if (v.Count >= 1) m = Translate(v[0], v.Count > 1 ? v[1] : 0f);
                    break;
                case "scale":
                    if (v.Count >= 1) { m.a = v[0]; m.d = v.Count > 1 ? v[1] : v[0]; }
                    break;
                case "rotate":
                    if (v.Count >= 1)
                    {
                        float rad = v[0] * Mathf.Deg2Rad, cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
                        m = new Matrix { a = cos, b = sin, c = -sin, d = cos };
                        if (v.Count >= 3) m = Translate(v[1], v[2]) * m * Translate(-v[1], -v[2]);
                    }
                    break;
                case "skewX":
                    if (v.Count >= 1) m.c = Mathf.Tan(v[0] * Mathf.Deg2Rad);
                    break;
                case "skewY":
                    if (v.Count >= 1) m.b = Mathf.Tan(v[0] * Mathf.Deg2Rad);
                    break;
            }
            result = result * m;
        }
        return result;
    }

    static SubPath Rect(float x, float y, float w, float h, XmlElement element)
    {
        var sub = new SubPath { closed = true };
        if (w <= 0f || h <= 0f) return sub;
        string rxText = element.GetAttribute("rx"), ryText = element.GetAttribute("ry");
        float rx = Number(rxText, -1f), ry = Number(ryText, -1f);
        if (rx < 0f) rx = ry;
        if (ry < 0f) ry = rx;
        rx = Mathf.Clamp(rx, 0f, w / 2f);
        ry = Mathf.Clamp(ry, 0f, h / 2f);
        if (rx <= 0f || ry <= 0f)
        {
            sub.nodes.Add(new Node(new Vector2(x, y)));
            sub.nodes.Add(new Node(new Vector2(x + w, y)));
            sub.nodes.Add(new Node(new Vector2(x + w, y + h)));
            sub.nodes.Add(new Node(new Vector2(x, y + h)));
            return sub;
        }
        float kx = rx * Kappa, ky = ry * Kappa;
        void Corner(Vector2 a, Vector2 aOut, Vector2 bIn, Vector2 b)
        {
            var na = new Node(a) { cout = aOut };
            var nb = new Node(b) { cin = bIn };
            sub.nodes.Add(na);
            sub.nodes.Add(nb);
        }
        Corner(new Vector2(x + w - rx, y), new Vector2(x + w - rx + kx, y), new Vector2(x + w, y + ry - ky), new Vector2(x + w, y + ry));
        Corner(new Vector2(x + w, y + h - ry), new Vector2(x + w, y + h - ry + ky), new Vector2(x + w - rx + kx, y + h), new Vector2(x + w - rx, y + h));
        Corner(new Vector2(x + rx, y + h), new Vector2(x + rx - kx, y + h), new Vector2(x, y + h - ry + ky), new Vector2(x, y + h - ry));
        Corner(new Vector2(x, y + ry), new Vector2(x, y + ry - ky), new Vector2(x + rx - kx, y), new Vector2(x + rx, y));
        return sub;
    }

    static SubPath Ellipse(float cx, float cy, float rx, float ry)
    {
        var sub = new SubPath { closed = true };
        if (rx <= 0f || ry <= 0f) return sub;
        float kx = rx * Kappa, ky = ry * Kappa;
        sub.nodes.Add(new Node(new Vector2(cx + rx, cy)) { cin = new Vector2(cx + rx, cy - ky), cout = new Vector2(cx + rx, cy + ky) });
        sub.nodes.Add(new Node(new Vector2(cx, cy + ry)) { cin = new Vector2(cx + kx, cy + ry), cout = new Vector2(cx - kx, cy + ry) });
        sub.nodes.Add(new Node(new Vector2(cx - rx, cy)) { cin = new Vector2(cx - rx, cy + ky), cout = new Vector2(cx - rx, cy - ky) });
        sub.nodes.Add(new Node(new Vector2(cx, cy - ry)) { cin = new Vector2(cx - kx, cy - ry), cout = new Vector2(cx + kx, cy - ry) });
        return sub;
    }

    /// <summary>The subpaths of path data (M, L, H, V, C, S, Q, T, A, Z and their relative forms).</summary>
    static List<SubPath> ParsePath(string d)
    {
        var subs = new List<SubPath>();
        if (string.IsNullOrEmpty(d)) return subs;
        SubPath sub = null;
        Vector2 cur = Vector2.zero, start = Vector2.zero, lastCubic = Vector2.zero, lastQuad = Vector2.zero;
        char cmd = ' ', prev = ' ';
        int i = 0;

        void Begin(Vector2 p)
        {
            sub = new SubPath();
            sub.nodes.Add(new Node(p));
            subs.Add(sub);
        }
        void EnsureOpen()
        {
            if (sub == null || sub.closed) Begin(cur);
        }
        void LineTo(Vector2 p)
        {
            EnsureOpen();
            sub.nodes.Add(new Node(p));
            cur = p;
        }
        void CubicTo(Vector2 c1, Vector2 c2, Vector2 p)
        {
            EnsureOpen();
            sub.nodes[sub.nodes.Count - 1].cout = c1;
            sub.nodes.Add(new Node(p) { cin = c2 });
            lastCubic = c2;
            cur = p;
        }

        while (true)
        {
            SkipSeparators(d, ref i);
            if (i >= d.Length) break;
            char ch = d[i];
            if (char.IsLetter(ch))
            {
                cmd = ch;
                i++;
                if (cmd == 'Z' || cmd == 'z')
                {
                    if (sub != null) sub.closed = true;
                    cur = start;
                    prev = cmd;
                    continue;
                }
            }
            else if (cmd == ' ' || cmd == 'Z' || cmd == 'z')
            {
                break;
            }
            bool rel = char.IsLower(cmd);
            Vector2 origin = rel ? cur : Vector2.zero;
            switch (char.ToUpperInvariant(cmd))
            {
                case 'M':
                {
                    if (!TryReadPoint(d, ref i, origin, out Vector2 p)) return subs;
                    Begin(p);
                    cur = start = p;
                    cmd = rel ? 'l' : 'L';
                    break;
                }
                case 'L':
                {
                    if (!TryReadPoint(d, ref i, origin, out Vector2 p)) return subs;
                    LineTo(p);
                    break;
                }
                case 'H':
                {
                    if (!TryReadNumber(d, ref i, out float x)) return subs;
                    LineTo(new Vector2(rel ? cur.x + x : x, cur.y));
                    break;
                }
                case 'V':
                {
                    if (!TryReadNumber(d, ref i, out float y)) return subs;
                    LineTo(new Vector2(cur.x, rel ? cur.y + y : y));
                    break;
                }
                case 'C':
                {
                    if (!TryReadPoint(d, ref i, origin, out Vector2 c1) || !TryReadPoint(d, ref i, origin, out Vector2 c2) || !TryReadPoint(d, ref i, origin, out Vector2 p)) return subs;
                    CubicTo(c1, c2, p);
                    break;
                }
                case 'S':
                {
                    Vector2 c1 = "CcSs".IndexOf(prev) >= 0 ? 2f * cur - lastCubic : cur;
                    if (!TryReadPoint(d, ref i, origin, out Vector2 c2) || !TryReadPoint(d, ref i, origin, out Vector2 p)) return subs;
                    CubicTo(c1, c2, p);
                    break;
                }
                case 'Q':
                {
                    if (!TryReadPoint(d, ref i, origin, out Vector2 q) || !TryReadPoint(d, ref i, origin, out Vector2 p)) return subs;
                    Vector2 from = cur;
                    CubicTo(from + 2f / 3f * (q - from), p + 2f / 3f * (q - p), p);
                    lastQuad = q;
                    break;
                }
                case 'T':
                {
                    Vector2 q = "QqTt".IndexOf(prev) >= 0 ? 2f * cur - lastQuad : cur;
                    if (!TryReadPoint(d, ref i, origin, out Vector2 p)) return subs;
                    Vector2 from = cur;
                    CubicTo(from + 2f / 3f * (q - from), p + 2f / 3f * (q - p), p);
                    lastQuad = q;
                    break;
                }
                case 'A':
                {
                    if (!TryReadNumber(d, ref i, out float rx) || !TryReadNumber(d, ref i, out float ry) || !TryReadNumber(d, ref i, out float angle)
                        || !TryReadFlag(d, ref i, out bool largeArc) || !TryReadFlag(d, ref i, out bool sweep) || !TryReadPoint(d, ref i, origin, out Vector2 p)) return subs;
                    ArcTo(cur, rx, ry, angle, largeArc, sweep, p, LineTo, CubicTo);
                    cur = p;
                    break;
                }
                default:
                    return subs;
            }
            prev = cmd;
        }
        return subs;
    }

    static bool TryReadPoint(string s, ref int i, Vector2 origin, out Vector2 p)
    {
        p = Vector2.zero;
        if (!TryReadNumber(s, ref i, out float x) || !TryReadNumber(s, ref i, out float y)) return false;
        p = origin + new Vector2(x, y);
        return true;
    }

    /// <summary>An elliptical arc as cubic pieces of at most a quarter turn each.</summary>
    static void ArcTo(Vector2 p0, float rx, float ry, float angleDeg, bool largeArc, bool sweep, Vector2 p1, Action<Vector2> lineTo, Action<Vector2, Vector2, Vector2> cubicTo)
    {
        if ((p1 - p0).sqrMagnitude < 1e-12f) return;
        rx = Mathf.Abs(rx);
        ry = Mathf.Abs(ry);
        if (rx < 1e-9f || ry < 1e-9f) { lineTo(p1); return; }
        double phi = angleDeg * Math.PI / 180.0, cos = Math.Cos(phi), sin = Math.Sin(phi);
        double dx2 = (p0.x - p1.x) / 2.0, dy2 = (p0.y - p1.y) / 2.0;
        double x1p = cos * dx2 + sin * dy2, y1p = -sin * dx2 + cos * dy2;
        double rxd = rx, ryd = ry;
        double lambda = x1p * x1p / (rxd * rxd) + y1p * y1p / (ryd * ryd);
        if (lambda > 1) { rxd *= Math.Sqrt(lambda); ryd *= Math.Sqrt(lambda); }
        double num = rxd * rxd * ryd * ryd - rxd * rxd * y1p * y1p - ryd * ryd * x1p * x1p;
        double den = rxd * rxd * y1p * y1p + ryd * ryd * x1p * x1p;
        double coef = Math.Sqrt(Math.Max(0, num / den)) * (largeArc == sweep ? -1 : 1);
        double cxp = coef * rxd * y1p / ryd, cyp = coef * -ryd * x1p / rxd;
        double cx = cos * cxp - sin * cyp + (p0.x + p1.x) / 2.0, cy = sin * cxp + cos * cyp + (p0.y + p1.y) / 2.0;
        double Angle(double ux, double uy, double vx, double vy) { return Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy); }
        double theta1 = Angle(1, 0, (x1p - cxp) / rxd, (y1p - cyp) / ryd);
        double dtheta = Angle((x1p - cxp) / rxd, (y1p - cyp) / ryd, (-x1p - cxp) / rxd, (-y1p - cyp) / ryd);
        if (!sweep && dtheta > 0) dtheta -= 2 * Math.PI;
        else if (sweep && dtheta < 0) dtheta += 2 * Math.PI;
        int segments = Math.Max(1, (int)Math.Ceiling(Math.Abs(dtheta) / (Math.PI / 2) - 1e-9));
        double delta = dtheta / segments, t = 4.0 / 3.0 * Math.Tan(delta / 4);
        Vector2 Point(double a) { return new Vector2((float)(cx + rxd * Math.Cos(a) * cos - ryd * Math.Sin(a) * sin), (float)(cy + rxd * Math.Cos(a) * sin + ryd * Math.Sin(a) * cos)); }
        Vector2 Tangent(double a) { return new Vector2((float)(-rxd * Math.Sin(a) * cos - ryd * Math.Cos(a) * sin), (float)(-rxd * Math.Sin(a) * sin + ryd * Math.Cos(a) * cos)); }
        for (int k = 0; k < segments; k++)
        {
            double a1 = theta1 + k * delta, a2 = a1 + delta;
            Vector2 from = Point(a1), to = k == segments - 1 ? p1 : Point(a2);
            cubicTo(from + (float)t * Tangent(a1), to - (float)t * Tangent(a2), to);
        }
    }
}
