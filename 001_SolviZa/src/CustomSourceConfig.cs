using System;
using System.Runtime.InteropServices;


namespace SolviZa
{
	/// <summary>
	/// Every setParam overload returns this, so calls can be chained.
	/// </summary>
	public class CustomSourceConfig : MapSourceConfig
	{

		/// <summary>
		/// Sets a parameter in the http map source.
		/// </summary>
		/// <remarks>
		/// This function will set a specific parameter in the http map source, and thus, it will be used by all tile servers behind it.  A parameter
		/// can be something like an access key or version number.  Set the parameters available for your tile server.
		/// <para>
		/// <b>Note:</b> In order for a parameter to be added to the request made a template needs to be set up. See the class detail page for setting up a
		/// template.
		/// </para> 
		/// </remarks>
		/// <param name="name"> The name of the parameter.
		/// This name is not required to include the brackets, e.g. just type apiKey for this parameter.</param>
		/// <param name="value"> The value of the parameter.</param>
		unsafe public CustomSourceConfig setParam(String name, double value)
		{
			// The name is marshalled as ANSI and freed once the native call returns. The native
			// side must copy it to keep it.
			IntPtr ptrName = Marshal.StringToHGlobalAnsi(name);
			sbyte *pszName = (sbyte *)ptrName.ToPointer();
			InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_setParam((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszName, value);
			Marshal.FreeHGlobal(ptrName);

			GC.KeepAlive(this);
			return this;
		}

		/// <summary>
		/// The float overload is kept apart so that a float argument does not widen to double.
		/// </summary>
		unsafe public CustomSourceConfig setParam(String name, float value)
		{
			IntPtr ptrName = Marshal.StringToHGlobalAnsi(name);
			sbyte *pszName = (sbyte *)ptrName.ToPointer();
			InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_setParam((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszName, value);
			Marshal.FreeHGlobal(ptrName);

			GC.KeepAlive(this);
			return this;
		}

		unsafe public CustomSourceConfig setParam(String name, int value)
		{
			IntPtr ptrName = Marshal.StringToHGlobalAnsi(name);
			sbyte *pszName = (sbyte *)ptrName.ToPointer();
			InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_setParam((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszName, value);
			Marshal.FreeHGlobal(ptrName);

			GC.KeepAlive(this);
			return this;
		}

		/// <summary>
		/// Both buffers are freed after the call. Neither may be kept by the native side.
		/// </summary>
		unsafe public CustomSourceConfig setParam(String name, String value)
		{
			IntPtr ptrName = Marshal.StringToHGlobalAnsi(name);
			sbyte *pszName = (sbyte *)ptrName.ToPointer();
			IntPtr ptrValue = Marshal.StringToHGlobalAnsi(value);
			sbyte *pszValue = (sbyte *)ptrValue.ToPointer();
			InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_setParam((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszName, pszValue);
			Marshal.FreeHGlobal(ptrName);
			Marshal.FreeHGlobal(ptrValue);

			GC.KeepAlive(this);
			return this;
		}

		/// <summary>
		/// Sets a header in the map source.  Headers are added after a call to downloadMapImage().
		/// </summary>
		/// <param name="name">The name of the header.</param>
		/// <param name="value">The value of the header.</param>
		unsafe public void setHeader(String name, String value)
		{
			// The header name and value are each allocated and freed in turn around the single
			// native call.
			IntPtr ptrName = Marshal.StringToHGlobalAnsi(name);
			sbyte *pszName = (sbyte *)ptrName.ToPointer();
			IntPtr ptrValue = Marshal.StringToHGlobalAnsi(value);
			sbyte *pszValue = (sbyte *)ptrValue.ToPointer();
			InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_setHeader((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszName, pszValue);
			Marshal.FreeHGlobal(ptrName);
			Marshal.FreeHGlobal(ptrValue);

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Returns the value of a given header.
		/// </summary>
		unsafe public String getHeader(String name)
		{
			IntPtr ptrName = Marshal.StringToHGlobalAnsi(name);
			sbyte *pszName = (sbyte *)ptrName.ToPointer();
			// The returned pointer is copied but never released here. A null pointer gives an
			// empty string, since new String on a null sbyte pointer returns String.Empty.
			String value = new String(InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_getHeader((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszName));
			Marshal.FreeHGlobal(ptrName);

			GC.KeepAlive(this);
			return value;
		}

		/// <summary>
		/// Sets the number of seconds that a connecting SSL socket will wait before timing out. 
		/// </summary>
		/// <remarks>
		/// By default, there is no timeout for download. If the timeout is reached before the map image is
		/// downloaded, the connection will be terminated and the image will be cancelled.
		/// </remarks>
		/// <param name="value"> The number of seconds that the socket should wait before timing out. </param>
		unsafe public int ConnectionTimeout
		{
			set{
				// The value is in seconds. By the remarks, there is no timeout by default.
				InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_ConnectionTimeout((InterMAPhics.CustomSourceConfig*)(getNativeObject()), value);

				GC.KeepAlive(this);
			}
			
			get
			{
				int timeout = InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_ConnectionTimeout((InterMAPhics.CustomSourceConfig*)(getNativeObject()));

				GC.KeepAlive(this);
				return timeout;
			}
		}

		/// <summary>
		/// Sets the user agent request.  Some tile servers do not accept '(null)' (the default) in the user-agent header.
		/// </summary>
		/// <param name="value"> User agent name. </param>
		unsafe public String UserAgent
		{
			set{
                // A null value marshals to a null pointer. It is passed on to native code as it
                // is.
                IntPtr ptrValue = Marshal.StringToHGlobalAnsi(value);
                sbyte *pszValue = (sbyte *)ptrValue.ToPointer();
				InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_UserAgent((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszValue);
                Marshal.FreeHGlobal(ptrValue);

				GC.KeepAlive(this);
			}
			get
			{
				// The native user agent is copied into a managed string each time it is read.
				String userAgent = new String(InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_UserAgent((InterMAPhics.CustomSourceConfig*)(getNativeObject())));

				GC.KeepAlive(this);
				return userAgent;
			}
		}


		/// <summary>
		/// Sets the proxy server.
		/// </summary>
		/// <param name="value"> Proxy server. </param>
		unsafe public String Proxy
		{
			set{
				// Same setter pattern as UserAgent.
				IntPtr ptrValue = Marshal.StringToHGlobalAnsi(value);
				sbyte *pszValue = (sbyte *)ptrValue.ToPointer();
				InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_Proxy((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszValue);
				Marshal.FreeHGlobal(ptrValue);

				GC.KeepAlive(this);
			}
			get
			{
				String proxy = new String(InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_Proxy((InterMAPhics.CustomSourceConfig*)(getNativeObject())));

				GC.KeepAlive(this);
				return proxy;
			}
		}

		/// <summary>
		/// Set the client certificate for this SSL connection. 
		/// </summary>
		/// <remarks>
		/// This is needed for https servers that use client
		/// to server authentication. 
		/// </remarks>
		/// <param name="value">The path to the client certificate.</param>
		unsafe public String ClientCertificatePath
		{
			set{
				// Holds a path to the certificate file, not its contents.
				IntPtr ptrValue = Marshal.StringToHGlobalAnsi(value);
				sbyte *pszValue = (sbyte *)ptrValue.ToPointer();
				InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_ClientCertificatePath((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszValue);
				Marshal.FreeHGlobal(ptrValue);

				GC.KeepAlive(this);
			}
			get
			{
				String path = new String(InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_ClientCertificatePath((InterMAPhics.CustomSourceConfig*)(getNativeObject())));

				GC.KeepAlive(this);
				return path;
			}
		}

		/// <summary>
        /// Sets the private key to be used for SSL communication. 
        /// </summary>
        /// <remarks>
        /// This key is required for 2 way ssl access, many tile servers require this.
        /// </remarks>
        /// <param name="value">the path to the client key.</param>
		unsafe public String ClientKeyPath
		{
			
			set{
				// Holds a path to the private key file.
				IntPtr ptrValue = Marshal.StringToHGlobalAnsi(value);
				sbyte *pszValue = (sbyte *)ptrValue.ToPointer();
				InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_ClientKeyPath((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszValue);
				Marshal.FreeHGlobal(ptrValue);

				GC.KeepAlive(this);
			}
			get
			{
				String path = new String(InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_ClientKeyPath((InterMAPhics.CustomSourceConfig*)(getNativeObject())));

				GC.KeepAlive(this);
				return path;
			}
		}

		/// <summary>
        /// Sets the client key password; if the key has a password.
        /// </summary>
		unsafe public String ClientKeyPassword
		{
			
			set{
				// The password makes a temporary copy in unmanaged memory. FreeHGlobal releases it
				// without clearing it first.
				IntPtr ptrValue = Marshal.StringToHGlobalAnsi(value);
				sbyte *pszValue = (sbyte *)ptrValue.ToPointer();
				InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_ClientKeyPassword((InterMAPhics.CustomSourceConfig*)(getNativeObject()), pszValue);
				Marshal.FreeHGlobal(ptrValue);

				GC.KeepAlive(this);
			}
			get
			{
				// Reading this returns the stored password in plain text.
				String password = new String(InterMAPhicsCPP.HTTPMapSource_CustomSourceConfig_ClientKeyPassword((InterMAPhics.CustomSourceConfig*)(getNativeObject())));

				GC.KeepAlive(this);
				return password;
			}
		}

		unsafe internal new InterMAPhics.CustomSourceConfig *getNativeObject()
		{
			return (InterMAPhics.CustomSourceConfig*)(((BaseObject)this).getNativeObject());
		}

	}
}
