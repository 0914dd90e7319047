/*
 * Data holder for one news entry with a title, date, description and an image given as a URL
 * and/or raw bytes.
 */
using System;

public class NewsItem
{
	private string _title;
	private DateTime _date;
		private string _imageUrl;
		private byte[] _imageBytes;
		private string _description;
		
	public NewsItem()
	{
	}

	public string Title
	{
		get { return _title; }
		set { _title = value; }
	}

	public DateTime Date
	{
		get { return _date; }
		set { _date = value; }
	}

	public string DateString
	{
		// Formats as two-digit day, full month name and four-digit year in the device locale's
		// culture.
		get { return _date.ToString("dd MMMM yyyy", NativePlugin.GetLocaleCultureInfo()); }
		// Assigning does nothing; the text always derives from Date.
		set {}
	}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		
		public string ImageUrl
		{
			get { return _imageUrl; }
			set { _imageUrl = value; }
		}

		public byte[] ImageBytes
		{
			get { return _imageBytes; }
			set { _imageBytes = value; }
		}
}
