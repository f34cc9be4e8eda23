using System.Reflection;
using Xunit;

namespace Tests.Data
{
	public class SecureValueTests
	{
		private static void flip(object holder, string field)
		{
			FieldInfo info = holder.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
			object value = info.GetValue(holder);
			if (value is byte[])
			{
				((byte[])value)[0] ^= 0x01;
			}
			else
			{
				info.SetValue(holder, (uint)value ^ 0x01u);
			}
		}

		/// <summary>
		/// A scrambled bool keeps its value however often it is scrambled; a ScrambleBoolFalse
		/// holding true (Instance's debug-build flag) reads false once its numbers are changed
		/// from outside.
		/// </summary>
		[Fact]
		public void ScrambledBoolsKeepTheirValueAndShowTampering()
		{
			ScrambleBoolFalse flag = new ScrambleBoolFalse(() => { return 644030050; }, true);
			ScrambleBoolTrue other = new ScrambleBoolTrue(() => { return 861777608u; });
			for (int i = 0; i < 200; i++)
			{
				flag.Scramble();
				other.Scramble();
				Assert.True(flag.IsData());
				Assert.False(other.IsData());
			}
			flag.SetData(false);
			other.SetData(true);
			for (int i = 0; i < 200; i++)
			{
				flag.Scramble();
				other.Scramble();
				Assert.False(flag.IsData());
				Assert.True(other.IsData());
			}

			flag.SetData(true);
			flip(flag, "_magic");
			Assert.False(flag.IsData());
			flag.SetData(true);
			flip(flag, "_code");
			Assert.False(flag.IsData());
		}

		/// <summary>
		/// A masked value survives every move to a new buffer; once its buffer or checksum is
		/// changed from outside it stays invalid through later moves, and the team power the game
		/// reads from it turns to 0 until the game stores a new one.
		/// </summary>
		[Fact]
		public void SecureValuesSurviveMovesAndShowTampering()
		{
			SecureValueMove<string> text = new SecureValueMove<string>(() => { return 0x2A1A7D1Du; }, "name ネーム");
			SecureValueMove<double> ratio = new SecureValueMove<double>(() => { return 7u; }, -0.25);
			SecureValueMove<long> big = new SecureValueMove<long>(() => { return 9u; }, long.MinValue + 3);
			for (int i = 0; i < 20; i++)
			{
				Assert.True(text.UpdateSecurity());
				Assert.True(ratio.UpdateSecurity());
				Assert.True(big.UpdateSecurity());
			}
			Assert.Equal("name ネーム", text.Value);
			Assert.Equal(-0.25, ratio.Value);
			Assert.Equal(long.MinValue + 3, big.Value);

			flip(ratio, "_check");
			Assert.False(ratio.IsValidValue());
			Assert.False(ratio.UpdateSecurity());
			Assert.False(ratio.IsValidValue());
			ratio.Value = 2.0;
			Assert.True(ratio.IsValidValue());

			TeamTotalPower.InitTotalPower(1234);
			TeamTotalPower.UpdateSecurity();
			TeamTotalPower.UpdateSecurity();
			Assert.Equal(1234, TeamTotalPower.GetCurrentTotalPower());
			object stored = typeof(TeamTotalPower).GetField("_sec_totalPower", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			flip(stored, "_data");
			Assert.Equal(0, TeamTotalPower.GetCurrentTotalPower());
			TeamTotalPower.UpdateSecurity();
			Assert.Equal(0, TeamTotalPower.GetCurrentTotalPower());
			TeamTotalPower.InitTotalPower(55);
			Assert.Equal(55, TeamTotalPower.GetCurrentTotalPower());
			TeamTotalPower.InitTotalPower(0);

			// The user data moves to a copy that holds the same values.
			UserData.InitData("{\"nickname\":\"Moved\",\"money\":12}", string.Empty);
			UserData.Info before = UserData.info;
			UserData.UpdateSecurity();
			Assert.NotSame(before, UserData.info);
			Assert.Equal("Moved", UserData.info.nickname);
			Assert.Equal(12u, UserData.info.money);
		}
	}
}
