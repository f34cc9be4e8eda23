/*
 * Decorator hooks for a HelpWindow and its HelpWindowData, called on open, display and close, plus
 * a bool close check.
 */
using UnityEngine;

public interface IHelpWindowDecorate
{
	void OnOpen( HelpWindow window, HelpWindowData data );
	void OnDisplay( HelpWindow window, HelpWindowData data );
	void OnClose( HelpWindow window, HelpWindowData data );
	bool CheckClose( HelpWindow window, HelpWindowData data );
}
