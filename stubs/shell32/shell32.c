/* Stand-in for shell32.dll's SHChangeNotify, which Mono lacks: Mono finds this library as
   libshell32.so beside the assembly. There is no Explorer here to tell of a change, so the
   notice goes nowhere. */
void SHChangeNotify(int wEventId, unsigned int uFlags, void *dwItem1, void *dwItem2)
{
}
