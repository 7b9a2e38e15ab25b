/*
 * Checks the Result types from templates. A code of zero means success and any other code means
 * failure. An exception becomes a failure with code -5000 and the exception's message. Copying
 * from another result keeps its code, subcode and value, and puts a label before its description.
 */
using templates;

namespace manager.tests
{
    public class ResultTests
    {
        [Fact]
        public void CodeZeroIsSuccessAnyOtherIsFailure()
        {
            Assert.True(Result.Ok.Success);
            var failed = new Result<int>(-2, "not blocked");
            Assert.True(failed.Fail);
            // ToString writes the code, a dash, the subcode, then the description. The subcode was
            // not set here and defaults to 0.
            Assert.Equal("-2-0 not blocked", failed.ToString());
        }

        [Fact]
        public void ExceptionBecomesFailureWithItsMessage()
        {
            var result = new Result<string>(new InvalidOperationException("boom"));
            Assert.True(result.Fail);
            Assert.Equal(-5000, result.Code);
            Assert.Equal("boom", result.Description);
        }

        [Fact]
        public void CopyKeepsCodeAndTypedValueAndPrefixesDescription()
        {
            var source = new Result<int>(7) { Code = -3, SubCode = 4, Description = "no reserve" };
            var copy = new Result<int>(source, "Block");
            Assert.Equal((-3, 4, 7), (copy.Code, copy.SubCode, copy.Value));
            Assert.Equal("Block: no reserve", copy.Description);

            // With an empty source description only the label remains. An untyped source leaves
            // Value at its default, which is null for string.
            var untyped = new Result<string>(new Result(-1, ""), "Load");
            Assert.Equal("Load", untyped.Description);
            Assert.Null(untyped.Value);
        }
    }
}
