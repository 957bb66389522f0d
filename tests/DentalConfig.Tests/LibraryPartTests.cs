using System.ComponentModel;
using System.Runtime.Versioning;
using DentalConfig.GenericLibrary;
using DentalConfig.Reflection;
using Xunit;

namespace DentalConfig.Tests;

public interface ILibraryPartTestMarker { }

public class LibraryPartTestBase : ILibraryPartTestMarker { }

public class LibraryPartTestDerived : LibraryPartTestBase { }

public abstract class LibraryPartTestAbstract : ILibraryPartTestMarker { }

public class LibraryPartTests
{
    [Fact]
    public void AssemblyMetadataFindsImplementersThroughBaseTypesAndReadsAssemblyAttributes()
    {
        using var metadata = AssemblyMetadata.Load(typeof(LibraryPartTests).Assembly.Location);

        var implementers = metadata.GetTypesImplementingOrExtending(typeof(ILibraryPartTestMarker), LookupOptions.Default)
            .Select(t => t.FullName).OrderBy(n => n).ToList();
        var withAbstract = metadata.GetTypesImplementingOrExtending(typeof(ILibraryPartTestMarker), new LookupOptions { IncludeAbstractTypes = true });
        var framework = metadata.GetAssemblyAttributes().Single(a => a.FullTypeName == typeof(TargetFrameworkAttribute).FullName);

        Assert.Equal(new[] { typeof(LibraryPartTestBase).FullName, typeof(LibraryPartTestDerived).FullName }, implementers);
        Assert.Contains(withAbstract, t => t.FullName == typeof(LibraryPartTestAbstract).FullName);
        Assert.StartsWith(".NETCoreApp", (string)framework.FixedArguments[0]);
    }

    public class Part
    {
        [DisplayInformation(0)] public string Maker { get; set; }
        [DisplayInformation(1)] public string Line { get; set; }
        [KeywordAttribute(1)] public string LineKey { get; set; }
    }

    private class PartLibrary : IGenericLibrary<Part>
    {
        public List<Part> Parts = new();
        public IEnumerable<Part> Entries => Parts;
        public event PropertyChangedEventHandler PropertyChanged;
        public void AddEntries(IEnumerable<Part> entriesToAdd) => Parts.AddRange(entriesToAdd);
        public KeywordAndDisplayInformation LastLoaded => default;
        public void LoadFolder(string path) => throw new NotSupportedException();
        public Task LoadFolderAsync(string path) => throw new NotSupportedException();
        public bool LoadFromFile(string path) => throw new NotSupportedException();
        public void ResetLibrary() => Parts.Clear();
        public object GetLibraryItemFromIdentifier(string identifier) => null;
    }

    [Fact]
    public void FilteredLibrarySelectsLevelByLevelStepsAndRestoresFromIdentifier()
    {
        var library = new PartLibrary();
        library.AddEntries(new[]
        {
            new Part { Maker = "Acme", Line = "Short", LineKey = "S" },
            new Part { Maker = "Acme", Line = "Long", LineKey = "L" },
            new Part { Maker = "Bolt", Line = "Mini", LineKey = "M" },
        });
        var filtered = new FilteredLibrary<Part>(library);
        var processed = 0;
        filtered.SelectionChangedAndEventsProcessed += (s, e) => processed++;

        filtered.SelectedLibrary = filtered.LibraryNames.First();
        Assert.Equal(new[] { "Short", "Long" }, filtered.CurrentTypes.Select(t => t.DisplayInformation));
        Assert.Null(filtered.SelectedObject);

        filtered.SelectedType = filtered.CurrentTypes.Last();
        Assert.Same(library.Parts[1], filtered.SelectedObject);
        Assert.Equal("Acme_L", filtered.ReconstructIdentifierFromSelection());

        filtered.SelectNext();
        Assert.Same(library.Parts[2], filtered.SelectedObject);
        filtered.SelectNext(numLevelsSelectedFromCode: 1);
        Assert.Same(library.Parts[2], filtered.SelectedObject);

        filtered.SelectBasedOnIdentifier("Acme_S");
        Assert.Same(library.Parts[0], filtered.SelectedObject);
        filtered.SelectBasedOnIdentifier("Acme_X");
        Assert.Null(filtered.SelectedObject);
        Assert.True(filtered.SelectedNonExistingValues);

        filtered.SelectedObjects.Add(library.Parts[0]);
        filtered.SelectedObjects.Add(library.Parts[1]);
        Assert.True(filtered.IsMixedSelection);
        Assert.Equal("Acme", filtered.SelectedLibrary?.Keyword);
        Assert.Equal(8, processed);
    }
}
