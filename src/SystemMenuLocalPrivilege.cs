/*
 * Shows a one-off information dialog chosen by an API name, then ends the scene. StartScene reads
 * the name from a TransitionParam, and on the first update sceneFirst builds the text. Only
 * "DebugInfo" produces any text: the server's debug lines, with colour markup added by parseInfo.
 * If there is text, it opens a big dialog and waits; closing the dialog moves to WaitExit_e. The
 * scene ends with code 1 once waitDialog is null, or straight away when there was nothing to show.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SystemMenuLocalPrivilege : ModeQuestMenu
{
	// *************************************************
	// define
	// *************************************************
	private enum Phase
	{
		First_e,
		DialogWait_e,
		WaitExit_e,
		Exit_e
	}

	// *************************************************
	// variable
	// *************************************************
	private Phase		phase	=	Phase.First_e;
	private string		apiName;
	private	DialogBase	waitDialog	=	null;

	// *************************************************
	// Concrete Classes
	// *************************************************
	public class TransitionParam
	{
		public string	apiName;
		public TransitionParam( string apiName )
		{
			this.apiName	=	apiName;
		}
	}

	// *************************************************
	// virtual
	// *************************************************
	protected override void AwakeScene()
	{
	}
	protected override void StartScene()
	{
		TransitionParam		tp	=	this.getIO<TransitionParam>();
		this.apiName			=	tp.apiName;
	}

	protected override void UpdateScene()
	{
		switch( this.phase )
		{
			case	Phase.First_e:
				this.sceneFirst();
				break;
			case	Phase.DialogWait_e:
				break;
			case	Phase.WaitExit_e:
				if( null == this.waitDialog )
				{
					this.phase	=	Phase.Exit_e;
				}
				break;
			case	Phase.Exit_e:
				// Called on every frame while the phase is Exit_e.
				this.sceneExit( new EndResult(1) );
				break;
		}	// ~switch
	}
	protected override void DestroyScene()
	{
	}

	// *************************************************
	// privates
	// *************************************************
	private	string	parseInfo( string info )
	{
		// Null or empty input is returned unchanged.
		if( string.IsNullOrEmpty(info) )
		{
			return	info;
		}

		string	outstring	=	string.Empty;
		for( int i=0; i<info.Length; i++)
		{
			char	c	=	info[i];
			switch( c )
			{
				// A span in parentheses, brackets included, is wrapped in a colour tag chosen by
				// whether it contains a space, followed by a reset tag. For example, "a(b c)d"
				// becomes "a[ffffAA](b c)[ffffff]d".
				case '(':
					int		ls1		=	info.IndexOf( ')', i+1 );
					// An opening bracket with no closing one is copied as plain text.
					if( 0 > ls1 )
					{
						outstring	=	outstring + c;
						continue;	// out of for
					}
					string	ls1string=	info.Substring( i, ls1 - i +1 );
					outstring	+=	( 0 <= ls1string.IndexOf( ' ' ) ? "[ffffAA]" : "[ffff00]" ) + ls1string + "[ffffff]";
					// Jumps to the closing bracket; the loop increment then carries on after it.
					i			=	ls1;
					break;
				// Square-bracket spans get the same treatment, using another pair of colour tags.
				case '[':
					int		ls2		=	info.IndexOf( ']', i+1 );
					if( 0 > ls2 )
					{
						outstring	=	outstring + c;
						continue;	// out of for
					}
					string	ls2string=	info.Substring( i, ls2 - i +1 );
					outstring	+=	( 0 <= ls2string.IndexOf( ' ' ) ? "[D0D0ff]" : "[A0A0ff]" ) + ls2string + "[ffffff]";
					i			=	ls2;
					break;
				default:
					outstring	=	outstring + c;
					break;
			}	// ~switch
		}	// ~for

		return	outstring;
	}

	private	void	sceneFirst()
	{
		string			outmember	=	string.Empty;
		switch( this.apiName )
		{
			case "DebugInfo":
				List<string>	ls	=	ServerAccess.getDebugInfoList();
				if( null == ls )
				{
					// A null list still shows a dialog. An empty list leaves outmember empty, so
					// the scene exits without one.
					outmember	=	"[ffff00]None";
				}
				else
				{
					outmember	=	string.Empty;
					foreach( string lsm in ls )
					{
						outmember	+=	parseInfo( lsm ) + "\n";
						outmember	+=	"[00ff00]---------------------------------------[ffffff]\n";
					}
				}
				break;
		}	// ~switch(this.apiName)

		if( string.IsNullOrEmpty( outmember ) )
		{
			this.phase	=	Phase.Exit_e;
		}
		else
		{
			string[]	aggregs	=	new	string[1]{ outmember };

			this.waitDialog		=	this.sceneDialogBox( "CommonBigDialog", this.resultDialogDelegate, null, aggregs );

			this.phase			=	Phase.DialogWait_e;
		}
	}
	
	private	void	resultDialogDelegate( DialogBoxBase instance, string key, int idx )
	{
		if( null != this.waitDialog )
		{
			this.waitDialog.Close( true, 0.15f, false );
		}
		// From here, WaitExit_e checks each frame until waitDialog reads as null.
		this.phase	=	Phase.WaitExit_e;
	}
}	// ~class SystemMenuLocalPrivilege
