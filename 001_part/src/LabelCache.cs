using System.Globalization;

namespace BackEnd;

/// <summary>
/// Look-up of the program's hidden texts by id. The texts are not part of this build, so each id
/// stands for itself.
/// </summary>
public static class LabelCache
{
    public static string Get(int id) => id.ToString(CultureInfo.InvariantCulture);
}
