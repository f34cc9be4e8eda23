/*
 * Home screen contract: exposes its UIPanel, requests transitions to quest menus or achievements,
 * toggles all UI, and gets, sets or appends banner name lists.
 */
using UnityEngine;

public interface IHomeTop
{
	UIPanel		GetPanel();

	bool	TransitionModeQuest( ModeQuest.MenuId toMenuId, object toParam );

	bool	TransitionAchievement( object toParam );

	void	AllUIEnabled( bool sw );

	void	GetBanner( string[] bannerNames );

    void    SetGetBannerList( string[] bannerNames );
    void    AddGetBannerList( string[] bannerNames );
}
