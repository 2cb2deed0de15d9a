/*
 * On Start, if Unity kept a report from a previous crash, clears all stored reports and opens a
 * mailto link. The link is addressed to the serialized mailAddress, has subject CrashReport, and
 * carries the URL-escaped report text as its body.
 */
using UnityEngine;

public class CrashReports : MonoBehaviour {
	private const string TITLE = "CrashReport";
	
	[SerializeField]
	private string mailAddress = string.Empty;
	
	private void Start() {
		if( CrashReport.lastReport != null ) {
			
			string strReport = CrashReport.lastReport.text;
			var time = CrashReport.lastReport.time;
			CrashReport.RemoveAll();
			
			strReport = strReport.Replace("+", "~");
			strReport = WWW.EscapeURL (strReport);
			strReport = strReport.Replace("+", "%20");
			strReport = strReport.Replace("~", "+");
			
			var strUrl = string.Format("mailto:{0}?subject={1}&body={2}", mailAddress, TITLE, strReport);
			
			Application.OpenURL(strUrl);
		}
	}
}
