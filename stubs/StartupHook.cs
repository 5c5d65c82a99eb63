// Stand-in for the product's hidden start-up hook that TwilioSms' static constructor calls: it
// does nothing.

namespace 록
{
    public static class 롣
    {
        public static void 록()
        {
        }
    }
}
