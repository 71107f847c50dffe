/*
 * One installment with a number, an optional due date and a non-nullable amount that defaults to
 * zero.
 */
using System;

namespace DalteLix.Fiscal.Modelo
{
    public class dup
    {
        public string nDup { get; set; }
        public DateTime? dVenc { get; set; }
        public decimal vDup { get; set; }
    }
}
