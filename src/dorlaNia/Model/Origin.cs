/*
 * Registration origin codes, from Unknown (0) to Registered (3).
 */
namespace dorlaNia.Model;
public enum Origin
{
    Unknown = 0,
    Unregistered = 1,
    Preregistered = 2,
    Registered = 3
}
