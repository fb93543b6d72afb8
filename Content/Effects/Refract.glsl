// params: Phase=0 Amount=0.01
void main()
{
   vec2 uv = vTexCoord0.xy;
   uv += Amount * vec2(sin(uv.y * 25.0 + Phase), cos(uv.x * 25.0 + Phase));
   gl_FragColor = texture2D(ps_s0, uv) * vFrontColor;
}
