/*
 * Summon list callbacks: input events on list items, plus gacha, banner and information selection.
 */
using UnityEngine;

public interface ISummonScrollView
{
	void	OnInputEvent( UIMessage.Event kind, SummonListItem item );
	bool	OnSelectGacha( GachaList.Info info );
	bool	OnSelectBanner( GachaList.Info info );
	bool	OnSelectInformation( GachaList.Info info );
}
