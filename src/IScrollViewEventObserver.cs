/*
 * Scroll view observer that toggles UI enablement and handles item, banner and information
 * selection.
 */
using UnityEngine;

public interface IScrollViewEventObserver<T>
{
	void	SetUIEnable( bool isEnable );
	bool	OnSelectItem( T item );
	bool	OnSelectBanner( T item );
	bool	OnSelectInformation( T item );
}
