using System.Collections.Generic;

/// <summary>
/// Order of the city objects listed in each shop category.
/// </summary>
[System.Serializable]
public class ShopOrder
{
	[System.Serializable]
	public class Category
	{
		public int category;
		public List<int> ids = new List<int>();
	}

	public List<Category> categories = new List<Category>();

	public List<int> GetOrderForCategory(int category)
	{
		foreach (Category c in categories)
			if (c.category == category) return c.ids;
		return new List<int>();
	}
}
