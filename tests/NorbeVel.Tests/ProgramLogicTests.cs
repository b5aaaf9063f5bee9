/*
 * Checks the helpers behind the report and the device readouts: filling the HTML report template,
 * joystick min/max tracking, unpacking packed date fields and naming POST status flags. Each test
 * feeds fixed values and compares exact outputs, so the expected strings and numbers record the
 * formats these helpers produce.
 */
using System.Collections.Generic;
using NorbeVel.Controls.ValueTypes;
using NorbeVel.Resources;
using NorbeVel.Util;
using Xunit;

namespace NorbeVel.Tests
{
    public class ProgramLogicTests
    {
        [Fact]
        public void TheReportTemplateIsFilledWhole()
        {
            var values = new Dictionary<string, string>
            {
                { "Type", "LSC" },
                { "Serial_Number", "SN123" },
                { "Manufacturing_Date", "13.12.26 | 10:30" },
                { "Modules", "[{\"mName\":\"M3  \",\"mBus_Addr\":\"0xAF\"}]" },
            };

            string html = new InputParser("report.html").Parse(values);

            // No "{{" left means every placeholder in the template was replaced.
            Assert.DoesNotContain("{{", html);
            Assert.Contains("<td>SN123</td>", html);
            // The Modules value lands unescaped inside a script assignment, so it must already be
            // valid JSON.
            Assert.Contains("var modules = [{\"mName\":\"M3  \",\"mBus_Addr\":\"0xAF\"}];", html);
        }

        [Fact]
        public void JoystickDataKeepsMinAndMaxUntilReset()
        {
            var data = new JoystickData();
            foreach (uint value in new uint[] { 2048, 400, 3700, 2100 })
            {
                data.HandleData(Axis.Y, value);
            }

            // After 2048, 400, 3700 and 2100, current is the last sample, while min and max hold
            // the extremes 400 and 3700.
            Assert.Equal(new uint[] { 2100, 400, 3700 }, new[] { data.GetCurrent(Axis.Y), data.GetMin(Axis.Y), data.GetMax(Axis.Y) });

            data.Reset();
            data.HandleData(Axis.Y, 2000);
            // After Reset the first sample seeds current, min and max alike, so 2000 appears three
            // times.
            Assert.Equal(new uint[] { 2000, 2000, 2000 }, new[] { data.GetCurrent(Axis.Y), data.GetMin(Axis.Y), data.GetMax(Axis.Y) });
        }

        [Fact]
        public void DateBitsReadBackEachFieldThatGetManDatePacks()
        {
            // Packed as MainWindow.GetManDate packs 31.12.2063 23:59:58, every field at its widest.
            uint packed = 58u | 59u << 6 | 23u << 12 | 31u << 17 | 12u << 22 | (2063u - 2000) << 26;

            // The fields as GetDateText asks for them, and the seconds.
            Assert.Equal(58, DateTransform.GetDateBits(packed, 0, 4));
            Assert.Equal(59, DateTransform.GetDateBits(packed, 6, 10));
            Assert.Equal(23, DateTransform.GetDateBits(packed, 12, 15));
            Assert.Equal(31, DateTransform.GetDateBits(packed, 17, 20));
            Assert.Equal(12, DateTransform.GetDateBits(packed, 22, 24));
            // The year field holds years since 2000, so 2063 reads back as 63.
            Assert.Equal(63, DateTransform.GetDateBits(packed, 26, 30));
        }

        [Fact]
        public void PostStatusNamesTheFailuresItHolds()
        {
            Assert.Equal("OK", PostStatus.GetStatus(0));
            // MaskPostTotal still yields "OK", so that mask alone is not reported as a failure.
            Assert.Equal("OK", PostStatus.GetStatus(Constants.MaskPostTotal));
            Assert.Equal("FlashFailed", PostStatus.GetStatus(Constants.MaskPostFlashFailed));
            // With two flags set, both names are joined by a comma and a space.
            Assert.Equal("WdFailed, JoyZeroFailed",
                PostStatus.GetStatus(Constants.MaskPostWdFailed | Constants.MaskPostJoyZeroFailed));
        }
    }
}
