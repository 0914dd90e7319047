/*
 * Java proxy for the SDK's delegate interface with no callback methods of its own; CBPlugin hands
 * a new one to onCreate.
 */
using UnityEngine;
 
public class CBDelegate : AndroidJavaProxy {
	 
	public CBDelegate():base("com.chartboost.sdk.ChartboostDelegate") {}
    

}
