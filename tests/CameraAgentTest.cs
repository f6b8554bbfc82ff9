/*
 * Checks that CameraAgent.ToMyInt32 gives the int for a numeric string and throws FormatException
 * for text such as "f/8".
 */
using NUnit.Framework;
using System;

namespace initCamera
{
    [TestFixture]
    public class CameraAgentTest
    {
        [Test]
        public void toMyInt32ParsesNumbersAndRethrowsOtherwise()
        {
            Assert.AreEqual(42, CameraAgent.ToMyInt32("42"));
            Assert.Throws<FormatException>(delegate { CameraAgent.ToMyInt32("f/8"); });
        }
    }
}
