/*
 * Validation attribute that rejects null and any value whose string form fails the IsUri extension
 * check, with a separate message for each.
 */
using POS.Common.Extensions;
using System;
using System.ComponentModel.DataAnnotations;

namespace POS.Data.Attributes
{
    public class IsUri : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value == null) return new ValidationResult("参数不能为空");
            // Only the boolean result is used; the parsed Uri is discarded.
            if (!value.ToString().IsUri(out Uri i))
            {
                return new ValidationResult("请输入正确的Url");
            }
            return ValidationResult.Success;
        }
    }
}
