using System.Xml.Linq;
using System.Xml.Serialization;
using DentalConfig;
using Xunit;

namespace DentalConfig.Tests;

// The host's start (examples/Host) cannot run here: DentalConfigBootstrapModule.Bootstrap names
// ITranslationProvider, which extends WPF's IValueConverter, so the module fails before its first
// registration; ConfigBase, which every reader below goes through, builds ApplicationSettingsProviderBase,
// whose fields hold WPF colours. What runs is the data files against the types the readers read.
public class HostStartTests
{
    private static string ConfigFile(string relativePath)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "src", "DentalConfig", "Config")))
        {
            dir = dir.Parent;
        }
        return Path.Combine(dir.FullName, "src", "DentalConfig", "Config", relativePath);
    }

    private static T Read<T>(string relativePath)
    {
        // ConfigBase.GetXmlSerializer's serializer where no prebuilt one exists.
        using var stream = File.OpenRead(ConfigFile(relativePath));
        return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
    }

    [Fact]
    public void TheShippedDataFilesHaveTheFormsTheirReadersRead()
    {
        // LoadOrUpdateApplicationSettings refuses a file whose root is not the settings type's name.
        Assert.Equal(nameof(ApplicationSettingsProviderBase), XDocument.Load(ConfigFile("config/ApplicationSettings.xml")).Root.Name.LocalName);
        Assert.Empty(Read<ColorDefinitionList>("config/Colors.xml"));
        var cultures = Read<CultureProvider>("config/Cultures.xml");
        Assert.Empty(cultures.CountryList);
        Assert.Empty(cultures.LanguageList);
        Assert.Empty(Read<TranslationContainer>("languages/english/DentalConfig-english.xml").Translations);
        // IconProvider.Load reads IconContainer, whose Icon type holds WPF images, so its serializer
        // cannot be built here: the root, and each icon's image beside the dictionary.
        var icons = XDocument.Load(ConfigFile("icons/DentalIconsStandard.dictionary")).Root;
        Assert.Equal(nameof(IconContainer), icons.Name.LocalName);
        Assert.All(icons.Element("Icons").Elements("Icon"), icon => Assert.True(File.Exists(ConfigFile("icons/" + icon.Element("Image").Value))));
    }
}
