using dorlaNia;
using dorlaNia.Model;
using Xunit;

namespace DentalConfig.Tests;

public class ScanPlanTests
{
    [Fact]
    public void ToothNeighboursJawsAndAntagonistsHoldAtTheJawEdges()
    {
        // Neighbours cross the midline but not the back of the jaw, nor from one jaw into the other.
        Assert.Equal(21, ToothServices.TOOTH_NUMBER_NEXT(11));
        Assert.Equal(41, ToothServices.TOOTH_NUMBER_NEXT(31));
        Assert.Equal(0, ToothServices.TOOTH_NUMBER_NEXT(28));
        Assert.Equal(0, ToothServices.TOOTH_NUMBER_PREV(18));
        Assert.Equal(0, ToothServices.TOOTH_NUMBER_NEXT(48));
        Assert.Equal(0, ToothServices.TOOTH_NUMBER_PREV(38));
        Assert.True(ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(31, 41));
        Assert.False(ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(28, 38));
        Assert.False(ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(18, 19));
        Assert.Equal("21", ToothServices.GetMesialToothIdForTooth("11"));
        Assert.Null(ToothServices.GetDistalToothIdForTooth("48"));

        Assert.True(ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(28));
        Assert.False(ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(31));
        Assert.Equal(Jaws.Lower, ToothServices.GetJawForTooth("38"));
        Assert.Equal(Jaws.Upper, ToothServices.GetOppositeJaw(Jaws.Lower));
        Assert.False(ToothServices.AllToothInSameJaws(new[] { "28", "38" }));
        Assert.Equal(14, ToothServices.GetTeethInJaw(Jaws.Lower, excludeThirdMolars: true).Count);

        Assert.Equal("48", ToothServices.GetAntagonistToothNumber("18"));
        Assert.Equal("38", ToothServices.GetAntagonistToothNumber("28"));
        Assert.Equal("21", ToothServices.GetAntagonistToothNumber("31"));

        var block = new ToothBlock();
        foreach (var n in new[] { 11, 21, 28 })
            block.AddTooth(new Tooth { Number = n });
        Assert.Equal(21, block.GetNext(block.ToothInBlock[0]).Number);
        Assert.False(block.HasNext(block.ToothInBlock[2]));
        Assert.True(block.IsInUpperJaw);
    }
}
