/*
 * Compiles one C# source string in memory with Roslyn into a release library, returning its bytes,
 * or null with up to ten error lines.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace AstraDerleyici;

public static class Derleyici
{
    public static byte[]? Derle(string kaynak, string[] referanslar, string derlemeAdi, out string? hatalar)
    {
        var agac = CSharpSyntaxTree.ParseText(kaynak, new CSharpParseOptions(LanguageVersion.Latest));

        // Missing reference paths are skipped silently instead of failing the build.
        var metadataReferanslari = referanslar.Where(File.Exists).Select(r =>
            MetadataReference.CreateFromFile(r));

        var opsiyonlar = new CSharpCompilationOptions(
            OutputKind.DynamicallyLinkedLibrary,
            optimizationLevel: OptimizationLevel.Release,
            allowUnsafe: true);

        var derleme = CSharpCompilation.Create(derlemeAdi, [agac], metadataReferanslari, opsiyonlar);

        using var ms = new MemoryStream();
        var sonuc = derleme.Emit(ms);

        if (!sonuc.Success)
        {
            hatalar = string.Join("\n", sonuc.Diagnostics
                .Where(d => d.Severity == DiagnosticSeverity.Error)
                .Take(10)
                .Select(d => $"Satır {d.Location.GetMappedLineSpan().StartLinePosition.Line + 1}: {d.GetMessage()} ({d.Id})"));
            return null;
        }

        hatalar = null;
        // hatalar is null exactly when bytes are returned.
        return ms.ToArray();
    }
}
