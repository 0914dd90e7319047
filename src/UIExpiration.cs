/*
 * Counts down to ExpirationDate, writes the time left as hours:minutes:seconds into a label, and
 * fills an optional UICustomProgressBar. Setting the date also stores the whole span from now,
 * which the progress uses as its total. Finished runs once when the date is reached and is then
 * cleared. Hidden forces Active to false.
 */
using System;
using UnityEngine;

[AddComponentMenu("NGUI/Custom/Countdown")]
public class UIExpiration : MonoBehaviour 
{	
	private DateTime expirationDate = DateTime.MinValue;
	public UILabel label;
	
	private bool bHidden; 
	private bool bActive = true;
	
	public Action Finished;
	
	private UICustomProgressBar progressBar; 
	private TimeSpan expirationDuration = TimeSpan.MinValue;
	
	public DateTime ExpirationDate
	{
		get { return expirationDate; }
		set 
		{ 
			expirationDate = value; 
			expirationDuration = expirationDate.Subtract(DateTime.UtcNow);
		}
	}
	
	public bool Hidden
	{
		get { return bHidden; }
		set { bHidden = value; Active = !bHidden; }
	}
	
	public bool Active
	{
		get { return bActive; }
		set 
		{ 
			// Hidden wins, so Active cannot be set to true while hidden.
			bActive = !Hidden && value;
			if (label != null)
				label.Visible = bActive;
		}
	}
	
	void Awake()
	{
		if (label == null)
			label = this.GetComponentInChildren<UILabel>();
		
		if (label != null)
			label.text = string.Empty;
		
		progressBar = this.GetComponent<UICustomProgressBar>();
	}
	
	void Update()
	{
		// MinValue means no date has been set.
		if (label == null || ExpirationDate == DateTime.MinValue)
			return;

		if (DateTime.UtcNow >= ExpirationDate)
		{
			if(Finished != null)
				Finished();
			Finished = null;
		}
		
		if (!Active)
			return;
		
		TimeSpan Time = ExpirationDate.Subtract(DateTime.UtcNow);
		
		// Days are counted into the hours: 1 day 2 hours shows as 26.
		int times = Time.Hours + Time.Days * 24;
		
		if (Time.Seconds == 0 && Time.Minutes == 0 && times == 0)
		{
			label.text = string.Empty;
		}
		else
		{
			label.text = ConvertTimeValue(times) + ":" + ConvertTimeValue(Time.Minutes) + ":" + ConvertTimeValue(Time.Seconds);
		}
		
		if (progressBar != null)
		{
			// Elapsed share of the span: 100 s in total with 25 s left gives 0.75.
			float p = 1.0F - (float)(Time.TotalSeconds / expirationDuration.TotalSeconds);
			if (p > 1)
				p = 1;
			
			progressBar.SetProgress(p);
		}
	}
	
	private string ConvertTimeValue(int v)
	{
		if (v < 0) v = 0;
		// Pads to two digits, so 5 gives "05" and -3 gives "00".
		return v > 9 ? v.ToString() : "0" + v;
	}
}
