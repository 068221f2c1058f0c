// News categories of the web API's news feed.
public class NewsAPI
{
	public enum NewsCategories
	{
		notifications = 1,
	}
}
