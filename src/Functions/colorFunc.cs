/*
 * Darkens a hex color by 10 per channel on the 0–255 scale and returns it as #RRGGBB, dropping
 * alpha; e.g. #FF8000 becomes #F57600.
 */
using System;
using Xamarin.Forms;

namespace dentatsukun.Functions
{
    public class colorFunc
    {
        public string colorRGB(string orgColor)
        {
            Color newColor = Color.FromHex(orgColor);
            double nR = newColor.R * 255;
            if(nR > 10)
            {
                nR = nR - 10;
            }
            double nG = newColor.G * 255;
            // Green and blue only shift above 20, so G=15 stays 15, while red shifts above 10.
            if(nG > 20)
            {
                nG = nG - 10;
            }
            double nB = newColor.B * 255;
            if(nB > 20)
            {
                nB = nB - 10;
            }
            return String.Format("#{0:X2}{1:X2}{2:X2}", ((int)nR),((int)nG),((int)nB));
        }
    }
}
