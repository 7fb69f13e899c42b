/*
 * Declares an empty public class with no members in the local services namespace.
 */
namespace AlveNia.Services.Local;

public class PlatformClass1
{
}
