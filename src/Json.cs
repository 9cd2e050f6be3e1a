/*
 * Reads JSON by recursive descent. Parse creates a Json holding the text and a cursor _i. Value
 * skips blanks and dispatches on the next character to the object, array, string, literal or
 * number reader. Those readers advance _i and call Value again for nested values. Each result is a
 * JsonValue node whose Kind says which field holds the data. Any malformed input ends in a
 * FormatException carrying the cursor position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LanroFen
{
    // Valor JSON lido pelo Json.Parse; o campo usado depende de Kind.
    public sealed class JsonValue
    {
        public JsonKind Kind;
        public string Str;
        public double Num;
        public bool Bool;
        public List<JsonValue> Arr;
        public Dictionary<string, JsonValue> Obj;

        // Campo de um objeto; null quando ausente ou quando o valor não é objeto.
        public JsonValue this[string key]
        {
            get
            {
                JsonValue v;
                // A non-object node has Obj null, so indexing an array or a string gives null
                // instead of throwing.
                return Obj != null && Obj.TryGetValue(key, out v) ? v : null;
            }
        }

        public string Text(string key)
        {
            var v = this[key];
            // Also returns null when the key exists but its value is not a string, because only
            // strings fill Str.
            return v == null ? null : v.Str;
        }

        public double Number(string key)
        {
            var v = this[key];
            // Absent keys and non-number values both read as 0.
            return v == null ? 0 : v.Num;
        }
    }

    // Leitor de JSON (somente leitura); lança FormatException em texto malformado.
    public sealed class Json
    {
        private readonly string _s;
        private int _i;

        private Json(string s) { _s = s; }

        public static JsonValue Parse(string text)
        {
            // Null text is read as empty, which then fails with the unexpected-end error.
            var p = new Json(text ?? "");
            var v = p.Value();
            p.SkipWs();
            // Only whitespace may follow the top-level value, so text like {} x is rejected here.
            if (p._i < p._s.Length) throw p.Error("texto após o valor");
            return v;
        }

        private FormatException Error(string what)
        {
            // The reported position is the cursor after the characters already consumed.
            return new FormatException("JSON inválido na posição " + _i + ": " + what);
        }

        private void SkipWs()
        {
            while (_i < _s.Length && (_s[_i] == ' ' || _s[_i] == '\t' || _s[_i] == '\n' || _s[_i] == '\r')) _i++;
        }

        private char Next()
        {
            if (_i >= _s.Length) throw Error("fim inesperado");
            return _s[_i++];
        }

        private void Expect(string word)
        {
            foreach (char c in word)
                if (Next() != c) throw Error("esperado '" + word + "'");
        }

        private JsonValue Value()
        {
            SkipWs();
            if (_i >= _s.Length) throw Error("fim inesperado");
            char c = _s[_i];
            if (c == '{') return ReadObject();
            if (c == '[') return ReadArray();
            if (c == '"') return new JsonValue { Kind = JsonKind.Str, Str = ReadString() };
            // Expect consumes the literal one character at a time, so "tru" fails with an
            // unexpected end.
            if (c == 't') { Expect("true"); return new JsonValue { Kind = JsonKind.Bool, Bool = true }; }
            if (c == 'f') { Expect("false"); return new JsonValue { Kind = JsonKind.Bool }; }
            if (c == 'n') { Expect("null"); return new JsonValue { Kind = JsonKind.Null }; }
            if (c == '-' || char.IsDigit(c)) return ReadNumber();
            throw Error("caractere '" + c + "'");
        }

        private JsonValue ReadObject()
        {
            var v = new JsonValue { Kind = JsonKind.Obj, Obj = new Dictionary<string, JsonValue>() };
            // Skips the opening brace. The empty-object check must come before the loop, because
            // the loop requires a key.
            _i++;
            SkipWs();
            if (_i < _s.Length && _s[_i] == '}') { _i++; return v; }
            while (true)
            {
                SkipWs();
                // A key is required after every comma, so a trailing comma as in {"a":1,} is
                // rejected here.
                if (_i >= _s.Length || _s[_i] != '"') throw Error("esperada chave");
                string key = ReadString();
                SkipWs();
                if (Next() != ':') throw Error("esperado ':'");
                // A repeated key overwrites the earlier value.
                v.Obj[key] = Value();
                SkipWs();
                char c = Next();
                if (c == '}') return v;
                if (c != ',') throw Error("esperado ',' ou '}'");
            }
        }

        private JsonValue ReadArray()
        {
            var v = new JsonValue { Kind = JsonKind.Arr, Arr = new List<JsonValue>() };
            _i++;
            SkipWs();
            if (_i < _s.Length && _s[_i] == ']') { _i++; return v; }
            while (true)
            {
                // A trailing comma makes Value see ']', which fails as an unexpected character.
                v.Arr.Add(Value());
                SkipWs();
                char c = Next();
                if (c == ']') return v;
                if (c != ',') throw Error("esperado ',' ou ']'");
            }
        }

        private string ReadString()
        {
            var sb = new StringBuilder();
            _i++;
            while (true)
            {
                char c = Next();
                if (c == '"') return sb.ToString();
                // Raw control characters below space, such as a newline, must be escaped inside a
                // string.
                if (c < ' ') throw Error("caractere de controle na string");
                if (c != '\\') { sb.Append(c); continue; }
                c = Next();
                switch (c)
                {
                    case '"': case '\\': case '/': sb.Append(c); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code = 0;
                        for (int k = 0; k < 4; k++)
                        {
                            // Hex digits match case-insensitively. For example, 00C7 gives 12*16+7
                            // = 199, which is the character Ç.
                            int d = "0123456789abcdef".IndexOf(char.ToLowerInvariant(Next()));
                            if (d < 0) throw Error("escape \\u");
                            code = code * 16 + d;
                        }
                        sb.Append((char)code);
                        break;
                    default: throw Error("escape '\\" + c + "'");
                }
            }
        }

        private JsonValue ReadNumber()
        {
            int start = _i;
            while (_i < _s.Length && "+-0123456789.eE".IndexOf(_s[_i]) >= 0) _i++;
            double d;
            // Collects the run of number-like characters and lets double.TryParse with the
            // invariant culture judge it. A lone "-" fails here, while -2.5e2 gives -250.
            if (!double.TryParse(_s.Substring(start, _i - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw Error("número");
            return new JsonValue { Kind = JsonKind.Num, Num = d };
        }
    }
}
