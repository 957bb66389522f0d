namespace dorlaNia
{
    /// <summary>
    /// Die Ids and Die DisplayIds are most of the time (for dormevio) identical. 
    /// But this interface can be used in case, they are different.
    /// </summary>
    public interface IDieIdToDieDisplayIdConverter
    {
        /// <summary>
        /// Accessing an invalid id might throw an exception.
        /// </summary>
        /// <param name="dieId"></param>
        /// <returns>The display id (e.g.: the die letter and die number 
        /// or maybe only the die number).</returns>
        string GetDisplayIdFromDieId(int dieId);
    }
}
