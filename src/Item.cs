/// <summary>
/// Plain data holder for one listed item: a page number plus text fields.
/// </summary>
public class Item { 
	public int page;
	public string name;
	public string price_sg;
	public string price_my;
	public string description;
	public string link;
	public string image;
}
