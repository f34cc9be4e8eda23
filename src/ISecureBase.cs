/*
 * Security contract with a single UpdateSecurity step that returns a bool.
 */
using UnityEngine;

public interface ISecureBase
{
	bool UpdateSecurity();
}
