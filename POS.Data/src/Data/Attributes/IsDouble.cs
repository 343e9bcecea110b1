/*
 * Validation attribute that accepts a value only when its string form parses as a double within an
 * inclusive range. A null value, a non-numeric value and an out-of-range value each get their own
 * error message.
 */
using System.ComponentModel.DataAnnotations;

namespace POS.Data.Attributes
{
    public class IsDouble : ValidationAttribute
    {
        private double MinNum = double.MinValue;
        private double MaxNum = double.MaxValue;

        public IsDouble() { }
        public IsDouble(double Min, double Max)
        {
            MinNum = Min;
            MaxNum = Max;
        }
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null) return new ValidationResult("参数不能为空");
            // Parsing uses the current culture. With Min 0 and Max 10, "10" passes because both
            // bounds are inclusive, while "10.5" fails the upper check.
            if (double.TryParse(value.ToString(), out var i))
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
                return new ValidationResult("请输入数字");
            }
            return ValidationResult.Success;
        }
    }
}
