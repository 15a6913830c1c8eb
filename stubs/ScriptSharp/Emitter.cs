// The stand-in Script# compiler's JavaScript writer: walks the project's syntax with Roslyn's
// semantic model and writes plain script as shared/scriptsharp.md describes.
using System.Globalization;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

sealed class Emitter
{
    static readonly HashSet<string> Reserved = new(StringComparer.Ordinal) {
        "ss", "arguments", "eval", "break", "case", "catch", "class", "const", "continue", "debugger", "default", "delete",
        "do", "else", "enum", "export", "extends", "false", "finally", "for", "function", "if", "import", "in",
        "instanceof", "new", "null", "return", "super", "switch", "this", "throw", "true", "try", "typeof", "var",
        "void", "while", "with", "yield", "let", "static", "implements", "interface", "package", "private",
        "protected", "public", "await", "window", "document", "jQuery", "undefined" };

    readonly CSharpCompilation _comp;
    readonly HashSet<SyntaxTree> _refTrees;
    readonly HashSet<string> _globals = new(StringComparer.Ordinal);
    SemanticModel _model;
    StringBuilder _sb;
    int _indent, _tmp;
    readonly Stack<string> _catchVars = new();

    public Emitter(CSharpCompilation comp, IEnumerable<SyntaxTree> refTrees)
    {
        _comp = comp;
        _refTrees = new HashSet<SyntaxTree>(refTrees);
        foreach (var t in comp.SyntaxTrees.Where(t => !_refTrees.Contains(t)))
            foreach (var c in t.GetRoot().DescendantNodes().OfType<BaseTypeDeclarationSyntax>())
                _globals.Add(TypeName((INamedTypeSymbol)comp.GetSemanticModel(t).GetDeclaredSymbol(c)).Split('.')[0]);
    }

    // ---------- names and attributes ----------

    static AttributeData Attr(ISymbol s, string name) =>
        s?.GetAttributes().FirstOrDefault(a => a.AttributeClass?.Name == name + "Attribute" || a.AttributeClass?.Name == name);
    static string AttrArg(ISymbol s, string name) => Attr(s, name)?.ConstructorArguments.FirstOrDefault().Value as string;

    bool IsLibrary(ITypeSymbol t)
    {
        if (t is not INamedTypeSymbol n) return true;
        n = n.OriginalDefinition;
        if (Attr(n, "Imported") != null) return true;
        var r = n.DeclaringSyntaxReferences.FirstOrDefault();
        return r == null || _refTrees.Contains(r.SyntaxTree);
    }

    string TypeName(INamedTypeSymbol t)
    {
        t = t.OriginalDefinition;
        if (Attr(t, "Mixin") != null) return AttrArg(t, "Mixin");
        var name = AttrArg(t, "ScriptName") ?? t.Name;
        if (t.ContainingType != null) return TypeName(t.ContainingType) + "$" + name;
        if (IsLibrary(t) || Attr(t, "IgnoreNamespace") != null || t.ContainingNamespace.IsGlobalNamespace) return name;
        return t.ContainingNamespace.ToDisplayString() + "." + name;
    }

    static ISymbol Root(ISymbol m)
    {
        while (true)
        {
            if (m is IMethodSymbol { OverriddenMethod: { } om }) m = om;
            else if (m is IPropertySymbol { OverriddenProperty: { } op }) m = op;
            else return m;
        }
    }

    static string MemberName(ISymbol m)
    {
        m = Root(m);
        if (m is IMethodSymbol { AssociatedSymbol: { } assoc }) m = assoc;
        var sn = AttrArg(m, "ScriptName");
        if (sn != null) return sn;
        if (Attr(m, "PreserveCase") != null) return m.Name;
        return char.ToLowerInvariant(m.Name[0]) + m.Name.Substring(1);
    }

    string Template(ISymbol m)
    {
        if (m is IMethodSymbol { ReducedFrom: { } rf }) m = rf;
        if (m is IMethodSymbol { AssociatedSymbol: { } assoc }) m = assoc;
        return AttrArg(m?.OriginalDefinition, "ScriptTemplate");
    }

    string Local(string name) => Reserved.Contains(name) || _globals.Contains(name) ? name + "$" : name;

    static string Str(string s)
    {
        var sb = new StringBuilder("'");
        foreach (var c in s)
            sb.Append(c switch
            {
                '\\' => "\\\\", '\'' => "\\'", '\n' => "\\n", '\r' => "\\r", '\t' => "\\t",
                '\u2028' => "\\u2028", '\u2029' => "\\u2029",
                _ => c < 0x20 ? "\\u" + ((int)c).ToString("x4") : c.ToString()
            });
        return sb.Append('\'').ToString();
    }

    static string Const(object v) => v switch
    {
        null => "null",
        string s => Str(s),
        char c => Str(c.ToString()),
        bool b => b ? "true" : "false",
        double d => d.ToString("R", CultureInfo.InvariantCulture),
        float f => ((double)f).ToString("R", CultureInfo.InvariantCulture),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture)
    };

    // ---------- output ----------

    void Line(string s) => _sb.Append(new string(' ', _indent * 4)).Append(s).Append('\n');

    public string Emit(List<SyntaxTree> trees, bool tests)
    {
        _sb = new StringBuilder();
        Line(tests ? "// Sytenex tests, written by the stand-in Script# compiler." : "// Sytenex, written by the stand-in Script# compiler.");
        var types = new List<(INamedTypeSymbol sym, ClassDeclarationSyntax decl, SemanticModel model)>();
        foreach (var t in trees)
        {
            var model = _comp.GetSemanticModel(t);
            foreach (var c in t.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>())
            {
                var sym = model.GetDeclaredSymbol(c);
                if (Attr(sym, "Imported") == null) types.Add((sym, c, model));
            }
        }
        // Base classes first.
        var ordered = new List<(INamedTypeSymbol sym, ClassDeclarationSyntax decl, SemanticModel model)>();
        var seen = new HashSet<INamedTypeSymbol>(SymbolEqualityComparer.Default);
        void Visit((INamedTypeSymbol sym, ClassDeclarationSyntax decl, SemanticModel model) t)
        {
            if (!seen.Add(t.sym)) return;
            var b = types.FirstOrDefault(x => SymbolEqualityComparer.Default.Equals(x.sym, t.sym.BaseType));
            if (b.sym != null) Visit(b);
            ordered.Add(t);
        }
        types.ForEach(Visit);
        var namespaces = new HashSet<string>();
        var statics = new List<(INamedTypeSymbol sym, string code, HashSet<INamedTypeSymbol> deps)>();
        foreach (var (sym, decl, model) in ordered)
        {
            _model = model;
            var name = TypeName(sym);
            if (Attr(sym, "Mixin") == null && name.Contains('.'))
            {
                var ns = name.Substring(0, name.LastIndexOf('.'));
                if (namespaces.Add(ns)) Line($"ss.ns('{ns}');");
            }
            var init = EmitClass(sym, decl, name);
            if (init != null) statics.Add((sym, init, StaticDeps(sym, decl)));
        }
        // Static initializers run after every type is defined: a base first, and a class whose
        // initializers read another's static fields after that one.
        var done = new HashSet<INamedTypeSymbol>(SymbolEqualityComparer.Default);
        var pending = statics.ToList();
        while (pending.Count > 0)
        {
            var next = pending.FirstOrDefault(p => p.deps.All(d => done.Contains(d) || !pending.Any(q => SymbolEqualityComparer.Default.Equals(q.sym, d))));
            if (next.sym == null) next = pending[0];
            pending.Remove(next);
            done.Add(next.sym);
            _sb.Append(next.code);
        }
        if (tests)
            foreach (var (sym, decl, model) in ordered.Where(t => t.sym.BaseType?.Name == "TestClass"))
            {
                Line($"QUnit.module('{sym.Name}');");
                foreach (var m in sym.GetMembers().OfType<IMethodSymbol>().Where(m => m.MethodKind == MethodKind.Ordinary && m.DeclaredAccessibility == Accessibility.Public && m.ReturnsVoid && m.Parameters.Length == 0 && !m.IsStatic))
                    Line($"QUnit.test('{m.Name}', function (assert) {{ return ss.runTest(assert, {TypeName(sym)}, '{MemberName(m)}'); }});");
            }
        return _sb.ToString();
    }

    HashSet<INamedTypeSymbol> StaticDeps(INamedTypeSymbol sym, ClassDeclarationSyntax decl)
    {
        var deps = new HashSet<INamedTypeSymbol>(SymbolEqualityComparer.Default);
        if (sym.BaseType != null && !IsLibrary(sym.BaseType)) deps.Add(sym.BaseType.OriginalDefinition);
        var visited = new HashSet<ISymbol>(SymbolEqualityComparer.Default);
        void Walk(SyntaxNode node, SemanticModel model)
        {
            foreach (var n in node.DescendantNodesAndSelf(x => x is not (LambdaExpressionSyntax or AnonymousMethodExpressionSyntax)))
            {
                if (n is not (IdentifierNameSyntax or GenericNameSyntax or ObjectCreationExpressionSyntax)) continue;
                var s = model.GetSymbolInfo(n).Symbol;
                if (s == null || s.ContainingType == null || IsLibrary(s.ContainingType)) continue;
                if (s is IFieldSymbol { IsStatic: true, IsConst: false } && !SymbolEqualityComparer.Default.Equals(s.ContainingType, sym))
                    deps.Add(s.ContainingType.OriginalDefinition);
                if (s is IPropertySymbol p) s = p.GetMethod;
                if (s is IMethodSymbol m && visited.Add(m))
                    foreach (var r in m.DeclaringSyntaxReferences)
                        Walk(r.GetSyntax(), _comp.GetSemanticModel(r.SyntaxTree));
            }
        }
        foreach (var m in decl.Members)
            if (m is FieldDeclarationSyntax f && f.Modifiers.Any(SyntaxKind.StaticKeyword) || m is ConstructorDeclarationSyntax c && c.Modifiers.Any(SyntaxKind.StaticKeyword))
                Walk(m, _model);
        return deps;
    }

    static bool HasBody(BaseMethodDeclarationSyntax m) => m.Body != null || m.ExpressionBody != null;

    string DefaultOf(ITypeSymbol t) => t.SpecialType switch
    {
        SpecialType.System_Boolean => "false",
        SpecialType.System_Int32 or SpecialType.System_Double or SpecialType.System_Single or SpecialType.System_Int64
            or SpecialType.System_Int16 or SpecialType.System_Byte or SpecialType.System_Decimal or SpecialType.System_UInt32 => "0",
        _ => "null"
    };

    string EmitClass(INamedTypeSymbol sym, ClassDeclarationSyntax decl, string name)
    {
        bool mixin = Attr(sym, "Mixin") != null;
        var baseType = sym.BaseType != null && !IsLibrary(sym.BaseType) ? sym.BaseType : null;
        Line("");
        if (!mixin)
        {
            var ctor = decl.Members.OfType<ConstructorDeclarationSyntax>().FirstOrDefault(c => !c.Modifiers.Any(SyntaxKind.StaticKeyword) && HasBody(c));
            var ps = ctor == null ? "" : Params(ctor.ParameterList);
            var head = name.Contains('.') ? name : "window." + name;
            Line($"{head} = function {sym.Name}({ps}) {{");
            _indent++;
            var fields = decl.Members.OfType<FieldDeclarationSyntax>().Where(f => !f.Modifiers.Any(SyntaxKind.StaticKeyword) && !f.Modifiers.Any(SyntaxKind.ConstKeyword)).SelectMany(f => f.Declaration.Variables).ToList();
            foreach (var v in fields.Where(v => v.Initializer == null))
                Line($"this.{MemberName(_model.GetDeclaredSymbol(v))} = {DefaultOf(((IFieldSymbol)_model.GetDeclaredSymbol(v)).Type)};");
            foreach (var v in fields.Where(v => v.Initializer != null))
                Line($"this.{MemberName(_model.GetDeclaredSymbol(v))} = {Expr(v.Initializer.Value)};");
            if (baseType != null)
            {
                var args = ctor?.Initializer is { ThisOrBaseKeyword.RawKind: (int)SyntaxKind.BaseKeyword } ini ? Args(ini.ArgumentList.Arguments) : "";
                Line($"{TypeName(baseType)}.call(this{(args.Length > 0 ? ", " + args : "")});");
            }
            if (ctor != null) Body(ctor.Body, ctor.ExpressionBody);
            _indent--;
            Line("};");
            Line($"ss.cls({name}, '{sym.ToDisplayString()}', {(baseType != null ? TypeName(baseType) : "null")});");
        }
        var staticInit = new StringBuilder();
        foreach (var member in decl.Members)
        {
            switch (member)
            {
                case MethodDeclarationSyntax m when HasBody(m):
                {
                    var ms = _model.GetDeclaredSymbol(m);
                    var mn = MemberName(ms);
                    var target = mixin ? name : ms.IsStatic ? name : name + ".prototype";
                    var fname = Reserved.Contains(mn) || !SyntaxFacts.IsValidIdentifier(mn) ? "" : " " + mn;
                    Line($"{target}.{mn} = function{fname}({Params(m.ParameterList)}) {{");
                    _indent++; Body(m.Body, m.ExpressionBody, !ms.ReturnsVoid); _indent--;
                    Line("};");
                    break;
                }
                case PropertyDeclarationSyntax p:
                {
                    var ps = _model.GetDeclaredSymbol(p);
                    var target = ps.IsStatic ? name : name + ".prototype";
                    string get = "undefined", set = "undefined";
                    if (p.ExpressionBody != null) get = Func("", null, p.ExpressionBody, true);
                    foreach (var a in p.AccessorList?.Accessors ?? default)
                        if (a.Keyword.IsKind(SyntaxKind.GetKeyword)) get = Func("", a.Body, a.ExpressionBody, true);
                        else set = Func("value", a.Body, a.ExpressionBody, false);
                    Line($"ss.prop({target}, '{MemberName(ps)}', {get}, {set});");
                    break;
                }
                case IndexerDeclarationSyntax ix:
                {
                    var ps = Params(ix.ParameterList);
                    foreach (var a in ix.AccessorList.Accessors)
                        if (a.Keyword.IsKind(SyntaxKind.GetKeyword)) Line($"{name}.prototype.get_item = {Func(ps, a.Body, a.ExpressionBody, true)};");
                        else Line($"{name}.prototype.set_item = {Func(ps + ", value", a.Body, a.ExpressionBody, false)};");
                    break;
                }
                case FieldDeclarationSyntax f when f.Modifiers.Any(SyntaxKind.StaticKeyword) && !f.Modifiers.Any(SyntaxKind.ConstKeyword):
                    foreach (var v in f.Declaration.Variables)
                    {
                        var fs = (IFieldSymbol)_model.GetDeclaredSymbol(v);
                        Line($"{name}.{MemberName(fs)} = {DefaultOf(fs.Type)};");
                        if (v.Initializer != null) staticInit.Append($"    {name}.{MemberName(fs)} = {Expr(v.Initializer.Value)};\n");
                    }
                    break;
                case ConstructorDeclarationSyntax c when c.Modifiers.Any(SyntaxKind.StaticKeyword) && c.Body != null:
                {
                    var saved = _sb; var savedIndent = _indent;
                    _sb = staticInit; _indent = 1;
                    Body(c.Body, null);
                    _sb = saved; _indent = savedIndent;
                    break;
                }
            }
        }
        return staticInit.Length == 0 ? null : $"(function () {{\n{staticInit}}})();\n";
    }

    string Params(BaseParameterListSyntax list) => string.Join(", ", list.Parameters.Select(p => Local(p.Identifier.ValueText)));

    string Func(string ps, BlockSyntax body, ArrowExpressionClauseSyntax arrow, bool returns)
    {
        var saved = _sb; var savedIndent = _indent;
        _sb = new StringBuilder(); _indent++;
        Body(body, arrow, returns);
        var inner = _sb.ToString();
        _sb = saved; _indent = savedIndent;
        return $"function ({ps}) {{\n{inner}{new string(' ', _indent * 4)}}}";
    }

    void Body(BlockSyntax body, ArrowExpressionClauseSyntax arrow, bool returns = false)
    {
        if (body != null) foreach (var s in body.Statements) Stmt(s);
        else if (arrow != null) Line((returns ? "return " : "") + Expr(arrow.Expression) + ";");
    }

    // ---------- statements ----------

    void Stmt(StatementSyntax s)
    {
        switch (s)
        {
            case BlockSyntax b:
                Line("{"); _indent++; foreach (var x in b.Statements) Stmt(x); _indent--; Line("}");
                break;
            case LocalDeclarationStatementSyntax d:
                Line(Decl(d.Declaration) + ";");
                break;
            case ExpressionStatementSyntax e:
            {
                if (e.Expression is InvocationExpressionSyntax inv && _model.GetSymbolInfo(inv).Symbol is IMethodSymbol m)
                {
                    // A call to any method carrying a Conditional attribute is dropped here
                    // whatever symbols are defined, while C# drops such a call only when the
                    // attribute's named symbol is undefined.
                    if (Attr(m, "Conditional") != null) break;
                    if (IsLiteral(m))
                    {
                        var text = LiteralText(inv).TrimEnd();
                        Line(text.EndsWith(";") || text.EndsWith("}") ? text : text + ";");
                        break;
                    }
                }
                Line(Expr(e.Expression) + ";");
                break;
            }
            case IfStatementSyntax i:
                Line($"if ({Expr(i.Condition)}) {{");
                Nested(i.Statement);
                var els = i.Else;
                while (els != null)
                {
                    if (els.Statement is IfStatementSyntax ei)
                    {
                        Line($"}} else if ({Expr(ei.Condition)}) {{");
                        Nested(ei.Statement);
                        els = ei.Else;
                    }
                    else { Line("} else {"); Nested(els.Statement); els = null; }
                }
                Line("}");
                break;
            case ForStatementSyntax f:
            {
                var init = f.Declaration != null ? Decl(f.Declaration) : string.Join(", ", f.Initializers.Select(Expr));
                Line($"for ({init}; {(f.Condition == null ? "" : Expr(f.Condition))}; {string.Join(", ", f.Incrementors.Select(Expr))}) {{");
                Nested(f.Statement);
                Line("}");
                break;
            }
            case ForEachStatementSyntax fe:
            {
                var n = ++_tmp;
                var ct = _model.GetTypeInfo(fe.Expression).Type;
                var v = Local(fe.Identifier.ValueText);
                Line("{");
                _indent++;
                Line($"let $c{n} = {Expr(fe.Expression)};");
                if (ct is INamedTypeSymbol { Name: "Dictionary" })
                {
                    Line($"for (let $k{n} in $c{n}) {{");
                    _indent++; Line($"let {v} = {{ key: $k{n}, value: $c{n}[$k{n}] }};"); _indent--;
                }
                else
                {
                    Line($"for (let $i{n} = 0; $i{n} < $c{n}.length; $i{n}++) {{");
                    _indent++; Line($"let {v} = $c{n}[$i{n}];"); _indent--;
                }
                Nested(fe.Statement);
                Line("}");
                _indent--;
                Line("}");
                break;
            }
            case WhileStatementSyntax w:
                Line($"while ({Expr(w.Condition)}) {{");
                Nested(w.Statement);
                Line("}");
                break;
            case DoStatementSyntax d:
                Line("do {");
                Nested(d.Statement);
                Line($"}} while ({Expr(d.Condition)});");
                break;
            case SwitchStatementSyntax sw:
                Line($"switch ({Expr(sw.Expression)}) {{");
                _indent++;
                foreach (var sec in sw.Sections)
                {
                    foreach (var l in sec.Labels)
                        Line(l is CaseSwitchLabelSyntax c ? $"case {ConstOrExpr(c.Value)}:" : "default:");
                    _indent++;
                    foreach (var x in sec.Statements) Stmt(x);
                    _indent--;
                }
                _indent--;
                Line("}");
                break;
            case TryStatementSyntax t:
                Line("try {");
                Nested(t.Block);
                // Only the first catch clause is written, and its exception type is not tested, so
                // it receives every exception; C# runs a catch only for a matching type and would
                // try the later clauses.
                foreach (var c in t.Catches.Take(1))
                {
                    var cv = c.Declaration != null && c.Declaration.Identifier.ValueText.Length > 0 ? Local(c.Declaration.Identifier.ValueText) : "$e" + (++_tmp);
                    Line($"}} catch ({cv}) {{");
                    _catchVars.Push(cv);
                    Nested(c.Block);
                    _catchVars.Pop();
                }
                if (t.Finally != null) { Line("} finally {"); Nested(t.Finally.Block); }
                Line("}");
                break;
            case ReturnStatementSyntax r:
                Line(r.Expression == null ? "return;" : $"return {Expr(r.Expression)};");
                break;
            case ThrowStatementSyntax th:
                Line($"throw {(th.Expression == null ? _catchVars.Peek() : Expr(th.Expression))};");
                break;
            case BreakStatementSyntax: Line("break;"); break;
            case ContinueStatementSyntax: Line("continue;"); break;
            case EmptyStatementSyntax: break;
            default:
                throw new NotSupportedException($"{s.GetLocation().GetLineSpan()}: statement {s.Kind()}");
        }
    }

    void Nested(StatementSyntax s)
    {
        _indent++;
        if (s is BlockSyntax b) foreach (var x in b.Statements) Stmt(x);
        else Stmt(s);
        _indent--;
    }

    string Decl(VariableDeclarationSyntax d) =>
        "let " + string.Join(", ", d.Variables.Select(v => Local(v.Identifier.ValueText) + (v.Initializer == null ? "" : " = " + Expr(v.Initializer.Value))));

    string ConstOrExpr(ExpressionSyntax e)
    {
        var c = _model.GetConstantValue(e);
        return c.HasValue ? Const(c.Value) : Expr(e);
    }

    // ---------- expressions ----------

    static bool IsLiteral(IMethodSymbol m) => m.Name == "Literal" && m.ContainingType.Name == "Script";

    static bool Simple(ExpressionSyntax e)
    {
        while (e is CastExpressionSyntax c) e = c.Expression;
        return e is IdentifierNameSyntax or GenericNameSyntax or MemberAccessExpressionSyntax or InvocationExpressionSyntax
            or ElementAccessExpressionSyntax or LiteralExpressionSyntax or ParenthesizedExpressionSyntax or ThisExpressionSyntax
            or ObjectCreationExpressionSyntax or ArrayCreationExpressionSyntax or ImplicitArrayCreationExpressionSyntax;
    }

    string Arg(ExpressionSyntax e) => Simple(e) ? Expr(e) : "(" + Expr(e) + ")";

    string Args(IEnumerable<ArgumentSyntax> args) => string.Join(", ", args.Select(a => Expr(a.Expression)));

    string LiteralText(InvocationExpressionSyntax inv)
    {
        var args = inv.ArgumentList.Arguments;
        var text = (string)_model.GetConstantValue(args[0].Expression).Value;
        for (int i = 1; i < args.Count; i++) text = text.Replace("{" + (i - 1) + "}", Arg(args[i].Expression));
        return text;
    }

    string ApplyTemplate(string template, string self, IList<ExpressionSyntax> args)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < template.Length; i++)
        {
            if (template[i] == '{')
            {
                int end = template.IndexOf('}', i);
                var key = template.Substring(i + 1, end - i - 1);
                if (key == "this") { sb.Append(self); i = end; continue; }
                if (key == "...") { sb.Append(string.Join(", ", args.Select(Expr))); i = end; continue; }
                if (int.TryParse(key, out int n)) { sb.Append(n < args.Count ? Arg(args[n]) : "undefined"); i = end; continue; }
            }
            sb.Append(template[i]);
        }
        return sb.ToString();
    }

    string Self(ExpressionSyntax target) => target == null || target is BaseExpressionSyntax ? "this" : Arg(target);

    string Expr(ExpressionSyntax e)
    {
        switch (e)
        {
            case LiteralExpressionSyntax l:
                if (l.IsKind(SyntaxKind.NumericLiteralExpression))
                {
                    var t = l.Token.Text;
                    return t.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? t : t.TrimEnd('f', 'F', 'd', 'D', 'm', 'M', 'l', 'L', 'u', 'U');
                }
                return Const(l.Token.Value);
            case ParenthesizedExpressionSyntax p:
                return "(" + Expr(p.Expression) + ")";
            case CastExpressionSyntax c:
                // A cast writes only its operand, so no conversion or type check happens; in C#, a
                // failed class cast throws InvalidCastException and a numeric cast to an integer
                // type truncates.
                return Expr(c.Expression);
            case ThisExpressionSyntax:
                return "this";
            case BaseExpressionSyntax:
                return "this";
            case IdentifierNameSyntax or GenericNameSyntax:
                return Name((SimpleNameSyntax)e, null);
            case MemberAccessExpressionSyntax ma:
                return Name(ma.Name, ma);
            case InvocationExpressionSyntax inv:
                return Invoke(inv);
            case ElementAccessExpressionSyntax ea:
            {
                var ix = _model.GetSymbolInfo(ea).Symbol as IPropertySymbol;
                if (ix != null && !IsLibrary(ix.ContainingType))
                    return $"{Self(ea.Expression)}.get_item({Args(ea.ArgumentList.Arguments)})";
                return $"{Self(ea.Expression)}[{Args(ea.ArgumentList.Arguments)}]";
            }
            case AssignmentExpressionSyntax a:
            {
                if (a.Left is ElementAccessExpressionSyntax lea && _model.GetSymbolInfo(lea).Symbol is IPropertySymbol ix && !IsLibrary(ix.ContainingType))
                {
                    var key = Args(lea.ArgumentList.Arguments);
                    var right = a.IsKind(SyntaxKind.SimpleAssignmentExpression) ? Expr(a.Right)
                        : $"{Self(lea.Expression)}.get_item({key}) {a.OperatorToken.Text.TrimEnd('=')} {Arg(a.Right)}";
                    return $"{Self(lea.Expression)}.set_item({key}, {right})";
                }
                if (a.IsKind(SyntaxKind.CoalesceAssignmentExpression))
                    return $"{Expr(a.Left)} = ss.nz({Expr(a.Left)}, () => ({Expr(a.Right)}))";
                return $"{Expr(a.Left)} {a.OperatorToken.Text} {Expr(a.Right)}";
            }
            case BinaryExpressionSyntax b:
                return Binary(b);
            case PrefixUnaryExpressionSyntax pu:
                return pu.OperatorToken.Text + Expr(pu.Operand);
            case PostfixUnaryExpressionSyntax po:
                return Expr(po.Operand) + po.OperatorToken.Text;
            case ConditionalExpressionSyntax ce:
                return $"{Expr(ce.Condition)} ? {Expr(ce.WhenTrue)} : {Expr(ce.WhenFalse)}";
            case ParenthesizedLambdaExpressionSyntax or SimpleLambdaExpressionSyntax or AnonymousMethodExpressionSyntax:
                return Lambda((AnonymousFunctionExpressionSyntax)e);
            case ObjectCreationExpressionSyntax oc:
                return New(oc);
            case AnonymousObjectCreationExpressionSyntax ao:
                return "{ " + string.Join(", ", ao.Initializers.Select(i => $"{(i.NameEquals?.Name.Identifier.ValueText ?? ((IdentifierNameSyntax)i.Expression).Identifier.ValueText)}: {Expr(i.Expression)}")) + " }";
            case ArrayCreationExpressionSyntax ac:
                return ac.Initializer != null ? Array(ac.Initializer) : $"new Array({Expr(ac.Type.RankSpecifiers[0].Sizes[0])})";
            case ImplicitArrayCreationExpressionSyntax ia:
                return Array(ia.Initializer);
            case InitializerExpressionSyntax ie when ie.IsKind(SyntaxKind.ArrayInitializerExpression):
                return Array(ie);
            case TypeOfExpressionSyntax to:
                return TypeName((INamedTypeSymbol)_model.GetTypeInfo(to.Type).Type);
            case InterpolatedStringExpressionSyntax interp:
                return "(" + string.Join(" + ", interp.Contents.Select(c => c is InterpolatedStringTextSyntax t ? Str(t.TextToken.ValueText) : "(" + Expr(((InterpolationSyntax)c).Expression) + ")").Prepend("''")) + ")";
            default:
                throw new NotSupportedException($"{e.GetLocation().GetLineSpan()}: expression {e.Kind()}");
        }
    }

    string Array(InitializerExpressionSyntax init) => "[" + string.Join(", ", init.Expressions.Select(Expr)) + "]";

    string Binary(BinaryExpressionSyntax b)
    {
        var op = b.OperatorToken.Text;
        switch (b.Kind())
        {
            case SyntaxKind.CoalesceExpression:
                return $"ss.nz({Expr(b.Left)}, () => ({Expr(b.Right)}))";
            case SyntaxKind.IsExpression:
                return $"ss.isOf({Expr(b.Left)}, {TypeName((INamedTypeSymbol)_model.GetTypeInfo(b.Right).Type)})";
            case SyntaxKind.AsExpression:
                return $"ss.as({Expr(b.Left)}, {TypeName((INamedTypeSymbol)_model.GetTypeInfo(b.Right).Type)})";
            case SyntaxKind.EqualsExpression or SyntaxKind.NotEqualsExpression:
                if (!b.Left.IsKind(SyntaxKind.NullLiteralExpression) && !b.Right.IsKind(SyntaxKind.NullLiteralExpression)) op += "=";
                break;
        }
        return $"{Expr(b.Left)} {op} {Expr(b.Right)}";
    }

    string Name(SimpleNameSyntax name, MemberAccessExpressionSyntax ma)
    {
        var node = (ExpressionSyntax)ma ?? name;
        var info = _model.GetSymbolInfo(node);
        var sym = info.Symbol ?? info.CandidateSymbols.FirstOrDefault();
        var target = ma?.Expression;
        switch (sym)
        {
            case null:
                throw new NotSupportedException($"{node.GetLocation().GetLineSpan()}: no symbol for {node}");
            case ILocalSymbol or IParameterSymbol:
                return Local(sym.Name);
            case INamedTypeSymbol t:
                return TypeName(t);
            case INamespaceSymbol:
                return sym.Name;
            case IFieldSymbol { ContainingType.TypeKind: TypeKind.Enum } ef:
                return Attr(ef.ContainingType, "NamedValues") != null ? Str(MemberName(ef)) : Const(ef.ConstantValue);
            case IFieldSymbol { IsConst: true } cf:
                return Const(cf.ConstantValue);
            case IMethodSymbol m:
                if (m.IsStatic || m.ReducedFrom != null) return TypeName(m.ContainingType) + "." + MemberName(m);
                return $"ss.bindm({Self(target)}, '{MemberName(m)}')";
        }
        var tpl = Template(sym);
        if (tpl != null) return ApplyTemplate(tpl, tpl.Contains("{this}") ? Self(target) : null, System.Array.Empty<ExpressionSyntax>());
        if (sym.IsStatic) return TypeName(sym.ContainingType) + "." + MemberName(sym);
        return Self(target) + "." + MemberName(sym);
    }

    string Invoke(InvocationExpressionSyntax inv)
    {
        var m = _model.GetSymbolInfo(inv).Symbol as IMethodSymbol;
        var args = inv.ArgumentList.Arguments.Select(a => a.Expression).ToList();
        var target = (inv.Expression as MemberAccessExpressionSyntax)?.Expression;
        if (m == null || m.MethodKind == MethodKind.DelegateInvoke)
            return $"{Expr(inv.Expression)}({string.Join(", ", args.Select(Expr))})";
        if (IsLiteral(m))
        {
            var text = LiteralText(inv).Trim().TrimEnd(';');
            return "(" + text + ")";
        }
        var tpl = Template(m);
        if (tpl != null) return ApplyTemplate(tpl, tpl.Contains("{this}") ? Self(target) : null, args);
        var call = "(" + string.Join(", ", args.Select(Expr)) + ")";
        if (m.IsStatic) return TypeName(m.ContainingType) + "." + MemberName(m) + call;
        if (target is BaseExpressionSyntax)
            return $"{TypeName(m.ContainingType)}.prototype.{MemberName(m)}.call(this{(args.Count > 0 ? ", " + string.Join(", ", args.Select(Expr)) : "")})";
        return Self(target) + "." + MemberName(m) + call;
    }

    string Lambda(AnonymousFunctionExpressionSyntax f)
    {
        var type = _model.GetTypeInfo(f).ConvertedType as INamedTypeSymbol;
        var returns = type?.DelegateInvokeMethod is { ReturnsVoid: false };
        var ps = f switch
        {
            SimpleLambdaExpressionSyntax s => Local(s.Parameter.Identifier.ValueText),
            ParenthesizedLambdaExpressionSyntax p => Params(p.ParameterList),
            AnonymousMethodExpressionSyntax a when a.ParameterList != null => Params(a.ParameterList),
            _ => ""
        };
        var saved = _sb; var savedIndent = _indent;
        _sb = new StringBuilder(); _indent++;
        if (f.Block != null) foreach (var s in f.Block.Statements) Stmt(s);
        else Line((returns ? "return " : "") + Expr(f.ExpressionBody) + ";");
        var inner = _sb.ToString();
        _sb = saved; _indent = savedIndent;
        var fn = $"function ({ps}) {{\n{inner}{new string(' ', _indent * 4)}}}";
        return UsesThis(f) ? $"ss.bind(this, {fn})" : fn;
    }

    bool UsesThis(SyntaxNode f)
    {
        bool uses = false;
        foreach (var n in f.DescendantNodes())
        {
            if (n is ThisExpressionSyntax or BaseExpressionSyntax) { uses = true; continue; }
            if (n is not IdentifierNameSyntax id) continue;
            if (id.Parent is NameEqualsSyntax || id.Parent is AssignmentExpressionSyntax asg && asg.Left == id && asg.Parent is InitializerExpressionSyntax) continue;
            var s = _model.GetSymbolInfo(id).Symbol;
            if (s?.ContainingType is { Name: "jQuery" } && s.Name is "This" or "Element") return false;
            if (s?.ContainingType is { Name: "jQuery" } && s.Name == "Current") { uses = true; continue; }
            if (id.Parent is MemberAccessExpressionSyntax ma && ma.Name == id) continue;
            if (s is IFieldSymbol or IPropertySymbol or IMethodSymbol or IEventSymbol && !s.IsStatic && s.ContainingType != null && !IsLibrary(s.ContainingType)) uses = true;
        }
        return uses;
    }

    string New(ObjectCreationExpressionSyntax oc)
    {
        var type = _model.GetTypeInfo(oc).Type as INamedTypeSymbol;
        var args = oc.ArgumentList?.Arguments.Select(a => a.Expression).ToList() ?? new List<ExpressionSyntax>();
        if (type.TypeKind == TypeKind.Delegate) return Expr(args[0]);
        var full = type.OriginalDefinition.ToDisplayString();
        if (full == "System.Dictionary")
        {
            var items = new List<ExpressionSyntax>();
            if (args.Count == 1 && args[0] is ArrayCreationExpressionSyntax or ImplicitArrayCreationExpressionSyntax)
                items.AddRange(((args[0] as ArrayCreationExpressionSyntax)?.Initializer ?? ((ImplicitArrayCreationExpressionSyntax)args[0]).Initializer).Expressions);
            else items.AddRange(args);
            if (oc.Initializer != null)
                foreach (var i in oc.Initializer.Expressions) items.AddRange(((InitializerExpressionSyntax)i).Expressions);
            var pairs = new List<string>();
            for (int i = 0; i + 1 < items.Count; i += 2)
            {
                var k = _model.GetConstantValue(items[i]);
                if (!k.HasValue) return $"ss.dict([{string.Join(", ", items.Select(Expr))}])";
                pairs.Add($"{Str((string)k.Value)}: {Expr(items[i + 1])}");
            }
            return pairs.Count == 0 ? "{}" : "{ " + string.Join(", ", pairs) + " }";
        }
        if (full.StartsWith("System.Collections.Generic.Dictionary")) return "{}";
        if (full.StartsWith("System.Collections.Generic.List")) return "[]";
        // An object initializer is an object literal of the members' script names.
        var fields = "{ " + string.Join(", ", (oc.Initializer?.Expressions ?? default).OfType<AssignmentExpressionSyntax>()
            .Select(a => $"{MemberName(_model.GetSymbolInfo(a.Left).Symbol)}: {Expr(a.Right)}")) + " }";
        if (IsLibrary(type) && AttrArg(type, "ScriptName") == "Object") return fields;
        var obj = $"new {TypeName(type)}({string.Join(", ", args.Select(Expr))})";
        return oc.Initializer == null ? obj : $"ss.init({obj}, {fields})";
    }
}
