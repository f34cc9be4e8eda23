/*
 * Switches UISprite visibility to match an evolution list item's type. Setting ItemType stores the
 * type and walks two arrays. Each sprite entry turns its one sprite on or off, and each object
 * entry does the same for every UISprite under its root object, using the entry's flag for that
 * type. Every flag defaults to true, so an entry stays visible unless one of its flags is cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class EvolutionListItemProperty : MonoBehaviour {
	/** List item type. */
	public EvolutionListItem.ItemType itemType;
	/** PropertySpriteData */
	public PropertySpriteData[] spriteData;
	/** PropertyObjectData */
	public PropertyObjectData[] objectData;

	/// <summary>
	/// Switch settings for one sprite, serializable so Unity can store them on the component.
	/// </summary>
	[Serializable]
	public class PropertySpriteData {
		/** Target UISprite */
		public UISprite sprite;
		public bool useDisableType;
		public bool useEnableType;
		public bool useBeforeOnlyType;
		public bool useAfterOnlyType;

		public PropertySpriteData() {
			sprite = null;
			useDisableType = true;
			useEnableType = true;
			useBeforeOnlyType = true;
			useAfterOnlyType = true;
		}
	}

	/// <summary>
	/// Works like PropertySpriteData but applies to every UISprite below rootObject instead of a
	/// single sprite.
	/// </summary>
	[Serializable]
	public class PropertyObjectData {
		/** Target RootObject */
		public GameObject rootObject;
		public bool useDisableType;
		public bool useEnableType;
		public bool useBeforeOnlyType;
		public bool useAfterOnlyType;
		/// <summary>
		/// Caches the sprites under rootObject. It is filled on first use and refilled only while
		/// empty, so sprites added later are not picked up.
		/// </summary>
		public List<UISprite> listSprite;

		public PropertyObjectData() {
			rootObject = null;
			useDisableType = true;
			useEnableType = true;
			useBeforeOnlyType = true;
			useAfterOnlyType = true;
			listSprite = null;
		}
	}

	/** Type of list item. */
	public EvolutionListItem.ItemType ItemType {
		get {
			return this.itemType;
		}
		// Only this setter reapplies visibility; writing the itemType field directly changes
		// nothing on screen.
		set {
			this.itemType = value;
			SetSpriteEnabel(this.itemType);
		}
	}

	/// <summary>
	/// Entries with a missing sprite or root object are skipped, and a type outside the four cases
	/// leaves every sprite as it was.
	/// </summary>
	private void SetSpriteEnabel(EvolutionListItem.ItemType type) {
		if (this.spriteData != null) {
			Array.ForEach(this.spriteData, obj => {
				if (obj.sprite) {
					switch (type) {
					case EvolutionListItem.ItemType.Disable_e:
						obj.sprite.enabled = obj.useDisableType;
						break;
					case EvolutionListItem.ItemType.Enable_e:
						obj.sprite.enabled = obj.useEnableType;
						break;
					case EvolutionListItem.ItemType.BeforeOnly_e:
						obj.sprite.enabled = obj.useBeforeOnlyType;
						break;
					case EvolutionListItem.ItemType.AfterOnly_e:
						obj.sprite.enabled = obj.useAfterOnlyType;
						break;
					default:
						break;
					}
				}
			});
		}
		if (this.objectData != null) {
			Array.ForEach(this.objectData, obj => {
				if (obj.rootObject) {
					// A null list is created and filled, an empty list is filled, and a filled
					// list is reused as it is.
					if (obj.listSprite == null) {
						obj.listSprite = new List<UISprite>();
						obj.listSprite.AddRange(VersionUtility.GetComponentsInChildren<UISprite>(obj.rootObject));
					} else if (obj.listSprite.Count == 0) {
						obj.listSprite.AddRange(VersionUtility.GetComponentsInChildren<UISprite>(obj.rootObject));
					}

					switch (type) {
					case EvolutionListItem.ItemType.Disable_e:
						obj.listSprite.ForEach(sprite => sprite.enabled = obj.useDisableType);
						break;
					case EvolutionListItem.ItemType.Enable_e:
						obj.listSprite.ForEach(sprite => sprite.enabled = obj.useEnableType);
						break;
					case EvolutionListItem.ItemType.BeforeOnly_e:
						obj.listSprite.ForEach(sprite => sprite.enabled = obj.useBeforeOnlyType);
						break;
					case EvolutionListItem.ItemType.AfterOnly_e:
						obj.listSprite.ForEach(sprite => sprite.enabled = obj.useAfterOnlyType);
						break;
					default:
						break;
					}
				}
			});
		}
	}
}
