namespace DentalConfig.Behavior
{
  public class NaturalNumberOnly : TextBoxInputRestrictionBehavior
  {
    /// <summary>
    /// Cannot use uint because a leading "-" does not lead to an error in uint.TryParse().
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public override bool IsInputAllowed(string text)
    {
      // Empty text is allowed, so clearing the field is not blocked.
      if (string.IsNullOrEmpty(text))
        return true;

      // Parsing as long and requiring >= 0 rejects "-5"; "0" passes.
      return long.TryParse(text, out var unsignedVal) && unsignedVal >= 0;
    }
  }
}
