/*
 * Static helpers that turn container property values, passed as object, into typed values. ToBool,
 * ToInt, ToString and ToDateTime return a success flag plus an out value, or fallbacks of false,
 * -1, "" and the default DateTime. They catch only InvalidCastException. ToFont, ToColor and
 * ToIntRange catch any exception and return a default value instead of a flag. Slider checks the
 * returned flag and substitutes its own fallbacks.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace GalraTia
{
    // Variant object to read AimmsNet Variant datatypes
    internal class Variant
    {
        public static bool ToBool( object o, out bool bVal )
        {
            if ( o != null )
            {
                try
                {
                    // Convert.ToBoolean maps nonzero numbers to true and accepts the strings
                    // "True" and "False".
                    bVal = Convert.ToBoolean( o );
                    return true;
                }
                catch ( InvalidCastException )
                {
                }
            }
            bVal = false;
            return false;
        }

        public static bool ToInt( object o, out int nVal )
        {
            if ( o != null )
            {
                try
                {
                    // Convert.ToInt32 rounds floating values to the nearest integer, ties to even,
                    // so 2.5 gives 2 and 3.5 gives 4.
                    nVal = Convert.ToInt32( o );
                    return true;
                }
                catch ( InvalidCastException )
                {
                }
            }
            // Since -1 is also a valid value, callers have to test the returned bool rather than
            // the number.
            nVal = -1;
            return false;
        }

        public static bool ToString( object o, out string sVal )
        {
            if ( o != null )
            {
                try
                {
                    sVal = System.Convert.ToString( o );
                    return true;
                }
                catch ( InvalidCastException )
                {
                }
            }
            sVal = "";
            return false;
        }

        public static bool ToDateTime( object o, out DateTime dateVal )
        {
            if ( o != null )
            {
                try
                {
                    dateVal = Convert.ToDateTime( o );
                    return true;
                }
                catch ( InvalidCastException )
                {
                }
            }
            // new DateTime() is DateTime.MinValue.
            dateVal = new DateTime();
            return false;
        }

        /// <summary>
        /// Parses "name,size" with optional ",bold", ",italic" and ",underlined" flags. Example:
        /// "Arial,10,bold,italic" takes the size from between the first and second commas, giving 10 bold italic.
        /// Any parse failure or a missing comma yields Arial 8.
        /// </summary>
        public static Font ToFont( object o )
        {
            // Font given as string fontname,size(,"bold")(,"italic")
            if ( o != null )
            {
                try
                {
                    string font = Convert.ToString( o );
                    int firstComma = font.IndexOf( ',' );
                    if ( firstComma >= 0 )
                    {
                        string fontName = font.Substring( 0, firstComma );
                        // The size ends at the next comma, or with only one comma at the end of the
                        // string, as in "Arial,10".
                        int lastComma = font.IndexOf( ',', firstComma + 1 );
                        if ( lastComma < 0 )
                        {
                            lastComma = font.Length;
                        }
                        // A size that is not a plain integer, such as "10.5", makes int.Parse
                        // throw, and the catch returns Arial 8.
                        int fontSize = int.Parse( font.Substring( firstComma + 1, lastComma - ( firstComma + 1 ) ) );
                        FontStyle style = FontStyle.Regular;
                        // Flags are matched case-sensitively anywhere after a comma, so ",Bold"
                        // adds no style.
                        if ( font.Contains( ",bold" ) )
                        {
                            style |= FontStyle.Bold;
                        }
                        if ( font.Contains( ",italic" ) )
                        {
                            style |= FontStyle.Italic;
                        }
                        if ( font.Contains( ",underlined" ) )
                        {
                            style |= FontStyle.Underline;
                        }
                        return new Font( fontName, fontSize, style );
                    }
                }
                catch ( Exception )
                {
                }
            }
            return new Font( "Arial", 8 );  // Use Arial on parsing errors.
        }

        public static Color ToColor( object v, Color defaultColor )
        {
            if (v != null)
            {
                try
                {
                    // The integer is read as a Win32 COLORREF with red in the low byte, so 255
                    // gives red; any failure returns defaultColor.
                    return ColorTranslator.FromWin32(Convert.ToInt32(v));
                }
                catch (Exception)
                {
                }
            }
            return defaultColor;
        }

        public static int ToIntRange( object v, int nMin, int nMax, int nDefault )
        {
            int rc = nDefault;
            if ( v != null )
            {
                try
                {
                    rc = Convert.ToInt32( v );
                }
                catch ( Exception )
                {
                }
            }
            // Both bounds are inclusive; ToIntRange(15, 0, 10, 5) returns 5, and nDefault itself
            // is never checked against the range.
            if ( rc < nMin || rc > nMax )
            {
                rc = nDefault;
            }
            return rc;
        }
    }
}
