/*
 * Callback signature that reports whether stored state was retrieved, together with its key-value
 * pairs.
 */
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine;

internal delegate void PersistentStateRetrievedHandler(bool success, Dictionary<string, string> state);
