namespace dorlaNia.Model
{
  public enum ArticulationOption
  {
    Undefined = 0,
    /// <summary>
    /// Scan of jaw (jaws) registered with articulator plate.
    /// </summary>
    ArticulatorPlate = 1,
    /// <summary>
    /// Scan of jaw (jaws) registered with used transfer-plate.
    /// </summary>
    TransferPlate = 2,
    /// <summary>
    /// Scan of jaw (jaws) registered with used articulator jig.
    /// </summary>
    ArticulatorJig = 3, 
    /// <summary>
    /// Values are explicit, so give new members new numbers.
    /// </summary>
    Unregistered = 4
  }
}
