/*
 * Plain data holders: a URL, method and form, and one batch entry that ServerConnection.When sends
 * as POST.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
public class Request
{
    public string url = string.Empty;
    public string method = string.Empty;
    public WWWForm data;
}

public class When
{
    public string url = string.Empty;
    public string httpType = string.Empty;
    public Dictionary<string, string> post_form;
    public RENROFENButton button;
}
