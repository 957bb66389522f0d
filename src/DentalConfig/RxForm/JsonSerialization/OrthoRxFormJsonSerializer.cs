/*
 * Converts an Rx form root to and from JSON using one shared options object. Import deserializes,
 * then requires every permanent tooth number in both jaws to have a non-null entry; otherwise it
 * throws a JsonException with a translated message listing the missing numbers. It can also reread
 * the stream to keep the raw text. The file-name overload opens the file read-only and delegates
 * to the stream overload.
 */
using DentalConfig.RxForm.JsonSerialization.Model;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DentalConfig.RxForm.JsonSerialization;

public static class OrthoRxFormJsonSerializer
{
    private static readonly List<int> ExpectedUpperJawToothNumbers =
    [
        11, 12, 13, 14, 15, 16, 17, 18, 21, 22, 23, 24, 25, 26, 27, 28
    ];

    private static readonly List<int> ExpectedLowerJawToothNumbers =
    [
        31, 32, 33, 34, 35, 36, 37, 38, 41, 42, 43, 44, 45, 46, 47, 48
    ];

    /// <summary>
    /// Reading matches names case-insensitively; writing uses camelCase names, and enums travel as
    /// lower snake_case strings, e.g. a member FooBar as foo_bar.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters =
        {
            new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower)
        },
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static string Export(RxFormRoot rxData)
    {
        return JsonSerializer.Serialize(rxData, SerializerOptions);
    }

    public static RxFormRoot Import(Stream jsonFileStream, bool includeJsonString = false)
    {
        var rxForm = JsonSerializer.Deserialize<RxFormRoot>(jsonFileStream, SerializerOptions);

        // Upper numbers are checked before lower ones, so the message lists upper gaps first; a
        // null Jaw reports all 32 numbers.
        var missingTeeth = GetMissingTeeth(rxForm.SolverenArtRx.Jaw);
        if (missingTeeth.Count > 0)
        {
            throw new JsonException(ConfigBase.Translation.StringFormat(
                "RxForm.JsonValidation.MissingToothDataErrorMessage",
                string.Join(",", missingTeeth)));
        }

        if (includeJsonString)
        {
            // Deserialize has consumed the stream, so it is rewound first; this needs a seekable
            // stream when includeJsonString is true.
            jsonFileStream.Position = 0;
            // Disposing the reader also closes jsonFileStream, so the caller cannot use the stream
            // afterwards.
            using var reader = new StreamReader(jsonFileStream, Encoding.UTF8);

            rxForm.OriginalJsonString = reader.ReadToEnd();
        }

        return rxForm;
    }

    public static RxFormRoot Import(string jsonFileName, bool includeJsonString = false)
    {
        using var fileStream = File.Open(jsonFileName, FileMode.Open, FileAccess.Read);
        return Import(fileStream, includeJsonString);
    }

    private static List<int> GetMissingTeeth(RxJaw jawData)
    {
        var missingTeeth = new List<int>();
        missingTeeth.AddRange(GetMissingTeethFromJawData(jawData?.Upper, ExpectedUpperJawToothNumbers));
        missingTeeth.AddRange(GetMissingTeethFromJawData(jawData?.Lower, ExpectedLowerJawToothNumbers));

        return missingTeeth;
    }

    private static List<int> GetMissingTeethFromJawData(
        Dictionary<int, RxTooth> jawData,
        List<int> expectedToothNumbers)
    {
        // A number counts as missing when the dictionary is null, lacks the key, or maps it to
        // null; e.g. Upper holding {11: null} and no 12 yields 11 and 12 among the results.
        return expectedToothNumbers.Where(
            toothNumber => !(jawData?.TryGetValue(toothNumber, out var rxTooth) ?? false) || rxTooth == null).ToList();
    }
}
