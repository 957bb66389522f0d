namespace dorlaNia
{
    public interface IDieIdToDieDisplayIdConverter
    {
        string GetDisplayIdFromDieId(int dieId);
    }
}
