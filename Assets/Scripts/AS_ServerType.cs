/// <summary>
/// Server the build talks to; the title shows a label on the test server.
/// </summary>
public enum AS_ServerType
{
	TestServer = 0,
	TEST = TestServer,
}
