using Newtonsoft.Json.Linq;
using Xunit;

namespace sollaVel.Tests
{
    [Collection("program")]
    public class MessageTests
    {
        private readonly ProgramFixture program;

        public MessageTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void MessageWithoutNonceGetsBadMessageAndEmptyOneNoReply()
        {
            var error = JObject.Parse(program.Send("{\"x\":1}"));
            Assert.Equal("100", (string)error["result"]);
            Assert.Equal(Core.SignServer.Dto.ErrorMsg.badMessage, (string)error["message"]);
            Assert.Null(program.Send("", 3));
        }

        [Fact]
        public void Command10AnswersTheVersionFromTheVersionFile()
        {
            var reply = JObject.Parse(program.Send("{\"nonce\":\"n1\",\"initMsg\":\"01\",\"command\":\"10\"}"));
            Assert.Equal("n1", (string)reply["nonce"]);
            Assert.Equal("0", (string)reply["result"]);
            Assert.Equal("1.0.0", (string)reply["version"]);
        }
    }
}
