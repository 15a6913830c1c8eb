// The stand-in Script# compiler (not Script# itself): one Roslyn compilation of the reference
// declarations in Reference/ and the project's C# (src/**/*.cs, example/**/*.cs), with no metadata
// references. Compile errors are printed as path(line,col): error CSnnnn: text and exit 1;
// otherwise it writes bin/Sytenex.js (all but the files under Tests/) and bin/Sytenex.test.js.
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

var root = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
var parse = new CSharpParseOptions(LanguageVersion.Latest);
var refDir = Path.Combine(root, "stubs", "ScriptSharp", "Reference");
var refFiles = Directory.GetFiles(refDir, "*.cs", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal);
var srcFiles = new[] { "src", "example" }.Select(d => Path.Combine(root, d)).Where(Directory.Exists)
    .SelectMany(d => Directory.GetFiles(d, "*.cs", SearchOption.AllDirectories)).OrderBy(f => f, StringComparer.Ordinal).ToList();

SyntaxTree Parse(string file) => CSharpSyntaxTree.ParseText(File.ReadAllText(file), parse, Path.GetRelativePath(root, file));
var refTrees = refFiles.Select(Parse).ToList();
var srcTrees = srcFiles.Select(Parse).ToList();

var compilation = CSharpCompilation.Create("Sytenex", refTrees.Concat(srcTrees), Array.Empty<MetadataReference>(),
    new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Disable));

var errors = compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
foreach (var d in errors)
{
    var span = d.Location.GetLineSpan();
    Console.Error.WriteLine($"{span.Path}({span.StartLinePosition.Line + 1},{span.StartLinePosition.Character + 1}): error {d.Id}: {d.GetMessage()}");
}
if (errors.Count > 0) return 1;

static bool IsTest(SyntaxTree t) => t.FilePath.Replace('\\', '/').Split('/').Contains("Tests");
var emitter = new Emitter(compilation, refTrees);
var bin = Path.Combine(root, "bin");
Directory.CreateDirectory(bin);
File.WriteAllText(Path.Combine(bin, "Sytenex.js"), emitter.Emit(srcTrees.Where(t => !IsTest(t)).ToList(), false));
File.WriteAllText(Path.Combine(bin, "Sytenex.test.js"), emitter.Emit(srcTrees.Where(IsTest).ToList(), true));
Console.WriteLine($"bin/Sytenex.js and bin/Sytenex.test.js written from {srcTrees.Count} files");
return 0;
