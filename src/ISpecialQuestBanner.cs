/*
 * Supplies banner materials, either a default one or one looked up by name.
 */
using UnityEngine;

public interface ISpecialQuestBanner
{
	Material	GetDefaultBanner();
	Material	GetBanner( string bannerName );
}
