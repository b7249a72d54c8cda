/*
 * Parses the command-line arguments into options, then runs the conversion.
 */
using System;

namespace LannoLor.ClipConv
{
	class ClipConverter
	{
		static void Main( string[] args )
		{
			Options opt = Options.Analyze( args );

			ClipFile.Convert( opt );
		}
	}
}
