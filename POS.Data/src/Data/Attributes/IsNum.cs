/*
 * Validation attribute that accepts a value only when its string form parses as an int within an
 * inclusive range. A null value, a non-integer value and an out-of-range value each get their own
 * error message.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Data.Attributes
{
    public class IsNum : ValidationAttribute
    {
        private int MinNum = int.MinValue;
        private int MaxNum = int.MaxValue;

        public IsNum() { }            
        /// <summary>
        /// The upper bound stays at int.MaxValue, so IsNum(1) accepts any integer that is 1 or
        /// more.
        /// </summary>
        public IsNum(int Min)
        {
            MinNum = Min;
        }
        public IsNum(int Min, int Max)
        {
            MinNum = Min;
            MaxNum = Max;
        }
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null) return new ValidationResult("参数不能为空");
            // A fractional input such as "3.5", or a number beyond int range, fails TryParse and
            // returns the integer-input message, not a range message.
            if (int.TryParse(value.ToString(), out var i))
            {
                if (i < MinNum)
                {
                    return new ValidationResult($"不能小于 {MinNum}");
                }
                else if (i > MaxNum)
                {
                    return new ValidationResult($"不能大于 {MaxNum}");
                }
            }
            else
            {
                return new ValidationResult("请输入一个整数");
            }
            return ValidationResult.Success;
        }
    }
}
