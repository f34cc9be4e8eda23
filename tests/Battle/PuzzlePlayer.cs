// Test player: chooses a place for each falling piece, goes there with the engine's keys and releases the stock with a flick up.
using System;
using UnityEngine;
using EngineState = DRASANEX.ObnerixCore.ObnerixCore.State;

namespace Tests.Battle
{
	public class PuzzlePlayer
	{
		private readonly ObnerixMain main;
		private int targetRot = -1;
		private int targetX;
		private int presses;
		private KeyCode held = KeyCode.None;
		private int flick = -1;
		private Vector2 flickAt;
		/// <summary>The stock rows the player flicks to the attack (more keeps the turn going, the lines charging the skills).</summary>
		public int FlickRows = 2;

		public PuzzlePlayer(ObnerixMain main)
		{
			this.main = main;
		}

		/// <summary>One frame's input: a key press or release, or a step of the flick.</summary>
		public void Step()
		{
			if (held != KeyCode.None)
			{
				EngineHost.ReleaseKey(held);
				held = KeyCode.None;
				return;
			}
			if (0 <= flick)
			{
				Flick();
				return;
			}
			if (!main.IsDropEnable || main.getEngineState() != EngineState.stateFalling || main.CurrentDropData.type < 0)
			{
				targetRot = -1;
				return;
			}
			// two stock rows or more (FlickRows) go to the attack before the next piece moves
			if (targetRot < 0 && FlickRows <= main.getLineStockCount())
			{
				Flick();
				return;
			}
			if (targetRot < 0)
			{
				Plan();
			}
			ObnerixBase.DropData drop = main.CurrentDropData;
			KeyCode key = KeyCode.UpArrow;
			if (presses < 12 && drop.rot != targetRot) key = KeyCode.Keypad1;
			else if (presses < 12 && drop.x < targetX) key = KeyCode.RightArrow;
			else if (presses < 12 && drop.x > targetX) key = KeyCode.LeftArrow;
			if (key == KeyCode.UpArrow) targetRot = -1;
			EngineHost.PressKey(key);
			held = key;
			presses++;
		}

		/// <summary>Lets go of the key held since the last step.</summary>
		public void Release()
		{
			if (held != KeyCode.None) EngineHost.ReleaseKey(held);
			held = KeyCode.None;
		}

		// a flick up from the lowest stock row, one touch phase a frame
		private void Flick()
		{
			if (flick < 0)
			{
				Rect field = main.GetFieldSize();
				Vector2 size = SceneBase._screen.ScreenSize;
				Vector3 local = new Vector3(field.center.x - size.x / 2, field.yMin + main.GridDrawHeight / 2 - size.y / 2, 0);
				Camera camera = Host.Program.Resolve("/UI_Root/Camera").GetComponent<Camera>();
				flickAt = camera.WorldToScreenPoint(SceneBase._guiMng.UiSysRoot.transform.TransformPoint(local));
				EngineHost.SetTouches(new Touch(1, flickAt, TouchPhase.Began));
			}
			else
			{
				EngineHost.SetTouches(new Touch(1, flickAt + new Vector2(0, 120), 0 == flick ? TouchPhase.Moved : TouchPhase.Ended));
			}
			flick = (1 == flick) ? -1 : flick + 1;
		}

		// the place (turn, column) that leaves the field lowest and flattest, with the fewest holes
		private void Plan()
		{
			ObnerixBase.ObnerixField[,] buf = main.Field_buf;
			int w = buf.GetLength(0), h = buf.GetLength(1);
			bool[,] field = new bool[w, h];
			for (int x = 0; x < w; ++x) for (int y = 0; y < h; ++y) field[x, y] = buf[x, y] != null && buf[x, y].color >= 0;
			int[,,] block = main.BlockDataGen[main.CurrentDropData.type];
			double best = double.MinValue;
			targetRot = main.CurrentDropData.rot;
			targetX = main.CurrentDropData.x;
			for (int rot = 0; rot < 4; ++rot)
			{
				for (int left = -3; left < w; ++left)
				{
					int top = -4;
					if (!Fits(field, block, rot, left, top)) continue;
					while (Fits(field, block, rot, left, top + 1)) top++;
					bool[,] placed = (bool[,])field.Clone();
					bool above = false;
					for (int py = 0; py < 4; ++py) for (int px = 0; px < 4; ++px)
					{
						if (block[rot, py, px] <= 0) continue;
						if (top + py < 0) above = true;
						else placed[left + px, top + py] = true;
					}
					double score = above ? double.MinValue : Score(placed);
					if (score > best)
					{
						best = score;
						targetRot = rot;
						targetX = left;
					}
				}
			}
			presses = 0;
		}

		private static bool Fits(bool[,] field, int[,,] block, int rot, int left, int top)
		{
			int w = field.GetLength(0), h = field.GetLength(1);
			for (int py = 0; py < 4; ++py) for (int px = 0; px < 4; ++px)
			{
				int x = left + px, y = top + py;
				if (block[rot, py, px] > 0 && (x < 0 || x >= w || y >= h || (y >= 0 && field[x, y]))) return false;
			}
			return true;
		}

		private static double Score(bool[,] field)
		{
			int w = field.GetLength(0), h = field.GetLength(1);
			int lines = 0, holes = 0, heights = 0, bumps = 0, prev = -1;
			for (int y = 0; y < h; ++y)
			{
				bool full = true;
				for (int x = 0; x < w; ++x) full &= field[x, y];
				if (full) lines++;
			}
			for (int x = 0; x < w; ++x)
			{
				int top = 0;
				while (top < h && !field[x, top]) top++;
				for (int y = top + 1; y < h; ++y) if (!field[x, y]) holes++;
				heights += h - top;
				if (prev >= 0) bumps += Math.Abs(h - top - prev);
				prev = h - top;
			}
			return -0.51 * heights + 0.76 * lines - 0.36 * holes - 0.18 * bumps;
		}
	}
}
