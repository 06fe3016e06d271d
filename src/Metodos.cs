/*
 * Static text helpers: hexadecimal formatting, accent stripping, and conversion of decimal-degree
 * coordinate text into degrees, minutes and seconds.
 */
using System;
using System.Globalization;
using System.Text;

namespace ConsumidorIASWS
{
    static class Metodos
    {
        public static String IntToHex(int valor, int digitos)
        {
            return valor.ToString("X" + digitos);
        }

        public static String NormatizaTexto(String texto)
        {
            StringBuilder semAcento = new StringBuilder();
            // FormD splits accents from their letters, so dropping non-spacing marks turns São
            // into Sao. Null text throws.
            foreach (char c in texto.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    semAcento.Append(c);
            }
            return semAcento.ToString().Normalize(NormalizationForm.FormC);
        }

        // graus decimais do XML em texto graus, minutos e segundos: 23°33''01.8" S
        public static String ConverteCoordenada(String valor, TipoCoordenada tipo)
        {
            if (String.IsNullOrWhiteSpace(valor))
                return "";
            double graus = double.Parse(valor, CultureInfo.InvariantCulture);
            // Counting whole tenths of a second keeps rounding in one place. For example, -23.5505
            // gives 847818 tenths, which is 23 degrees, 33 minutes, 01.8 seconds, S. Zero comes
            // out as S or W, since only positive values give N or E.
            long decimosDeSegundo = (long)Math.Round(Math.Abs(graus) * 36000);
            String hemisferio = tipo == TipoCoordenada.latitude ? (graus > 0 ? "N" : "S") : (graus > 0 ? "E" : "W");
            return String.Format(CultureInfo.InvariantCulture, "{0:00}°{1:00}''{2:00.0}\" {3}",
                decimosDeSegundo / 36000, decimosDeSegundo / 600 % 60, decimosDeSegundo % 600 / 10.0, hemisferio);
        }
    }
}
