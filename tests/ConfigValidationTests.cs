/*
 * Checks that ConfigCould.Errors is empty for valid URLs and then holds one message per wrong
 * field, keyed by property name: a malformed URL, a port above 65535, a negative similarity and a
 * non-integer camera index.
 */
using POS.Data.Entity;
using Xunit;

namespace POS.Tests
{
    public class ConfigValidationTests
    {
        [Fact]
        public void ConfigCouldReportsEachWrongField()
        {
            var config = new ConfigCould { serverIp = "http://127.0.0.1:18080", AI_IP = "http://127.0.0.1:8011" };
            Assert.Empty(config.Errors);

            config.serverIp = "not a url";
            config.FM_Local_Data_Port = 70000;
            config.DishSimilarity = -1;
            config.CI_CAMERA_INDEX = "1.5";

            var errors = config.Errors;
            Assert.Equal("请输入正确的Url", errors[nameof(ConfigCould.serverIp)]);
            Assert.Equal("不能大于 65535", errors[nameof(ConfigCould.FM_Local_Data_Port)]);
            Assert.Equal("不能小于 0", errors[nameof(ConfigCould.DishSimilarity)]);
            Assert.Equal("请输入一个整数", errors[nameof(ConfigCould.CI_CAMERA_INDEX)]);
            Assert.Equal(4, errors.Count);
        }
    }
}
