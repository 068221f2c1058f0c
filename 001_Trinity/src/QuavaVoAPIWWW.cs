/*
 * Wraps one web request behind a single interface, using either Unity's WWW class or an
 * HTTP.Request, chosen once in the constructor. Callers run an Init overload, then Send, poll
 * isDone, then read HasError and GetErrorMessage or hand the result to SetRequestResponse, and
 * finally Close. Exceptions thrown by Init, Send, isDone and Close are caught and stored in
 * m_HasError and m_ErrorMessage, which the status and send calls check before touching the
 * request.
 */
using System;

using UnityEngine;

public class QuavaVoAPIWWW
{
	
	public enum Type
	{
		WWW,
		HTTP
	}
	protected Type m_Type = Type.WWW;
	
	public QuavaVoAPIWWW(Type t)
	{
		m_Type = t;
	}
	
	
	protected WWW wwwReq;
	
	/// <summary>
	/// Builds a GET request of the chosen kind; a constructor exception sets the error state, so
	/// the following calls report the stored message.
	/// </summary>
	public void Init(string url)
	{
		try
		{
			switch (m_Type)
			{	
			case Type.WWW:
				wwwReq = new WWW(url);
				break;
			case Type.HTTP:
				wwwReq2 = new HTTP.Request("get", url);
				break;
			default:
				break;
			}
		}
		catch (Exception e)
		{
			m_HasError = true;
			m_ErrorMessage = "WWWInitError: " + e.ToString();
		}
	}
	
	public void Init(string url, WWWForm postData)
	{
		try
		{
			switch (m_Type)
			{	
			case Type.WWW:
				wwwReq = new WWW(url, postData);
				break;
			case Type.HTTP:
				// The form's headers are copied one by one because the HTTP request takes only the
				// raw body bytes here.
				wwwReq2 = new HTTP.Request("post", url, postData.data);
				foreach (string key in postData.headers.Keys)
				{
					wwwReq2.AddHeader(key, postData.headers[key] as string);
				}
				break;
			default:
				break;
			}
		}
		catch (Exception e)
		{
			m_HasError = true;
			m_ErrorMessage = "WWWInitError: " + e.ToString();
			
		}
	}
	
	/// <summary>
	/// Only the HTTP request has a retry setting; on the WWW path the count is ignored.
	/// </summary>
	public void SetRetryCount(int count)
	{
		if (m_HasError)
			return;
		
		switch (m_Type)
		{	
		case Type.WWW:
			break;
		case Type.HTTP:
			wwwReq2.maximumRetryCount = count;
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// A WWW request starts as soon as it is constructed in Init, so Send only does work on the
	/// HTTP path.
	/// </summary>
	public void Send()
	{
		try
		{
			if (m_HasError)
				return;
			
			switch (m_Type)
			{	
			case Type.WWW:
				break;
			case Type.HTTP:
				wwwReq2.Send();
				break;
			default:
				break;
			}
		}
		catch (Exception e)
		{
			m_HasError = true;
			m_ErrorMessage = "WWWSendError: " + e.ToString();
		}
		
	}
	
	public bool isDone
	{
		get
		{
			try
			{
				if (!m_HasError)
					switch (m_Type)
				{	
				case Type.WWW:
					return wwwReq.isDone;
				case Type.HTTP:
					return wwwReq2.isDone;
				default:
					break;
				}
			}
			catch (Exception e)
			{
				m_HasError = true;
				m_ErrorMessage = "WWWIsDoneError: " + e.ToString();
			}
			// Reached when an error is stored or reading the request threw, so polling loops treat
			// a failed request as finished.
			return true;
		}
	}
	
	protected bool m_HasError = false;
	protected string m_ErrorMessage = string.Empty;
	
	/// <summary>
	/// A stored Init, Send or isDone error wins; otherwise the active request's own error state is
	/// read.
	/// </summary>
	public bool HasError()
	{
		if (m_HasError)
			return m_HasError;
		
		switch (m_Type)
		{	
		case Type.WWW:
			return !string.IsNullOrEmpty(wwwReq.error);
		case Type.HTTP:
			return HTTPHasError(wwwReq2);
		default:
			return false;
		}
	}
	
	public bool HasErrorMessage()
	{
		if (m_HasError)
			return m_HasError;
		
		switch (m_Type)
		{	
		case Type.WWW:
			return !string.IsNullOrEmpty(wwwReq.error);
		case Type.HTTP:
			return wwwReq2.response != null;	
		default:
			return false;
		}
	}
	
	public string GetErrorMessage()
	{
		if (m_HasError)
			return m_ErrorMessage;
		
		switch (m_Type)
		{	
		case Type.WWW:
			return wwwReq.error;
		case Type.HTTP:
			if (wwwReq2.exception != null)
				return wwwReq2.exception.ToString();
			return wwwReq2.response.message + ":" + wwwReq2.response.Text;
		default:
			return string.Empty;
		}
	}
	
	
	
	protected HTTP.Request wwwReq2;
	
	public void SetRequestResponse(QuavaVoAPIModels.EndApiRequest request)
	{
		switch (m_Type)
		{	
		case Type.WWW:
			request.SetResponse(wwwReq);
			break;
		case Type.HTTP:
			if (wwwReq2.response != null)
				request.SetResponse(wwwReq2.response);
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// Anything outside 200 to 299 counts as failure, so a 304 or a redirect status returns true,
	/// as do a missing request, a missing response or a recorded exception.
	/// </summary>
	public static bool HTTPHasError(HTTP.Request request)
	{
		
		if (request == null || request.response == null
		    || request.response.status < 200 || request.response.status > 299 
		    || request.exception != null)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Only the WWW object is disposed; the HTTP path has nothing to release here.
	/// </summary>
	public void Close()
	{
		try
		{		
			switch (m_Type)
			{	
			case Type.WWW:
				wwwReq.Dispose();
				break;
			case Type.HTTP:
				break;
			default:
				break;
			}
		}
		catch (Exception e)
		{
			m_HasError = true;
			m_ErrorMessage = "WWWCloseError: " + e.ToString();
		}
	}
	
}
