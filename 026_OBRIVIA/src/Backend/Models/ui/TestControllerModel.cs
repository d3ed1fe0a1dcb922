/*
 * ExecuteTest names a test, a class and a test id, all as strings.
 */
namespace OBRIVIA.Backend.Models.ui
{
    public class TestControllerModel
    {
        public class ExecuteTest
        {
            public string TestName { get; set; }
            public string ClassName { get; set; }
            public string TestId { get; set; }
        }
    }
}
