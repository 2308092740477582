/*
 * Holds one listing's symbol, status, name and numeric id, and turns the status into a badge brush
 * and a text brush. Both brushes use the same test: one color pair when Status equals one label
 * from LabelCache, another pair otherwise.
 */
using Avalonia.Media;

namespace BackEnd;

public sealed class ListingInfo {
    private string symbol;      // Symbol
    private string status;      // Status
    private string name;        // Name
    private long cId;           // CId
    
    public ListingInfo(string symbol, string status, string name, long cId) {
        Symbol = symbol;
        Status = status;
        Name = name;
        CId = cId;
    }
    
    public string Symbol {
        get => symbol;
        set => symbol = value;
    }
    
    public string Status {
        get => status;
        set => status = value;
    }
    
    public string Name {
        get => name;
        set => name = value;
    }
    
    public long CId {
        get => cId;
        set => cId = value;
    }
    
    // Computed properties for status badge colors
    public IBrush StatusBadgeColor {
        // A new brush is built on every read. The test is the ordinal, case-sensitive string ==,
        // so a null status or one differing only in case gets the second color.
        get => Status == LabelCache.Get(1127877801)
            ? new SolidColorBrush(Color.Parse(LabelCache.Get(1127877829)))
            : new SolidColorBrush(Color.Parse(LabelCache.Get(1127877815)));
    }
    
    /// <summary>
    /// This repeats the badge's status test, so the text color always matches the badge branch that
    /// was chosen.
    /// </summary>
    public IBrush StatusTextColor {
        get => Status == LabelCache.Get(1127877801)
            ? new SolidColorBrush(Color.Parse(LabelCache.Get(1127877857)))
            : new SolidColorBrush(Color.Parse(LabelCache.Get(1127877843)));
    }
}
