/*
 * Plain notification record: id, title, username, creation date, type code, and integer pin and
 * read markers; strings default to empty.
 */
namespace AlnoVio.Crypto.Shared;

public class Notification
{
	public Notification()
	{
	}

	public long NtfId { get; set; }
	public string Title { get; set; } = string.Empty;
	public string Username { get; set; } = string.Empty;
	public DateTime CreatedDate { get; set; }
	public string TypeCode { get; set; } = string.Empty;
	public int IsPinToTop { get; set; }
	public int IsRead { get; set; }
}
