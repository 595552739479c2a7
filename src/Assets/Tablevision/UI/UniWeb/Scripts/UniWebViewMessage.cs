using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A structure to parse and store the message data. Used by OnReceivedMessage event in UniWebView.cs.
/// </summary>
public struct UniWebViewMessage {

    /// <summary>
    /// Initializes a new instance of the <see cref="T:UniWebViewMessage"/> struct from a raw string.
    /// </summary>
    /// <param name="rawMessage">Raw message.</param>
	public UniWebViewMessage(string rawMessage) : this() {
		// The this() initializer zeroes the struct so its auto-properties can be assigned here. On
		// a bad scheme, scheme, path and args stay null.
		this.rawMessage = rawMessage;

        string[] schemeSplitResult = rawMessage.Split(new string[]{"://"}, System.StringSplitOptions.None);

        if (schemeSplitResult.Length >= 2) {
            scheme = schemeSplitResult[0];
            string argString = string.Empty;

            // The remaining pieces are rejoined, so any later "://" stays in the path.
            for (int i = 1; i < schemeSplitResult.Length; i++) {
                argString += (i > 1 ? "://" : "") + schemeSplitResult[i];
            }
            
            string[] argSplitResult = argString.Split(new char[]{'?'});

            path = argSplitResult[0];
            args = new Dictionary<string, string>();
            
            if (argSplitResult.Length > 1) {
                string[] pairs = argSplitResult[1].Split(new char[]{'&'});
                
                foreach (string pair in pairs) {
                    string[] keyValue = pair.Split(new char[]{'='});
                    
                    // A pair without '=' is skipped, and only the text after the first '=' up to
                    // any second '=' is kept as the value. Keys are not unescaped, and a repeated
                    // key keeps its last value.
                    if (keyValue.Length > 1) {
                        args[keyValue[0]] = WWW.UnEscapeURL(keyValue[1]);
                    }
                }
            }
        } else {
            Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
        }
    }

    /// <summary>
    /// Gets the raw message.
    /// </summary>
    /// <value>The raw message.</value>
    public string rawMessage { get; private set; }

    /// <summary>
    /// Gets the scheme of the message.
    /// </summary>
    /// <value>The scheme.</value>
    public string scheme { get; private set; }

    /// <summary>
    /// Gets the path stored in the message.
    /// </summary>
    /// <value>The path.</value>
    public string path { get; private set; }

    /// <summary>
    /// Gets the args dictionary stored in the message.
    /// </summary>
    /// <value>The arguments.</value>
    public Dictionary<string, string> args { get; private set; }
}
