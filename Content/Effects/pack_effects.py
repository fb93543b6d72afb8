#!/usr/bin/env python3
# Packs each pixel-shader-only GLSL effect in this folder (NAME.glsl) into MonoGame's OpenGL MGFX v10 format,
# wrapped in an XNB for ContentManager.Load<Effect>("...NAME"). The first line of a .glsl names its float
# parameters with defaults: "// params: Radius=0.5 Step=0,0" (a comma makes a vector). Each one becomes a
# register of ps_uniforms_vec4, read in the shader through the #define that this script adds. An optional
# second line "// textures: BloomTexture" adds textures on samplers ps_s1, ps_s2, ...
import glob, os, struct

def s7(n):
    out = b''
    while True:
        b = n & 0x7f; n >>= 7
        out += bytes([b | (0x80 if n else 0)])
        if not n: return out

def st(x):
    x = x.encode('utf-8'); return s7(len(x)) + x

def mg_hash(data):
    h = -2128831035
    for b in data:
        h = ((h * 16777619) & 0xffffffff) ^ b
        h = h - (1 << 32) if h & 0x80000000 else h
    def a(v): return ((v + (1 << 31)) % (1 << 32)) - (1 << 31)
    h = a(h + (h << 13)); h = a(h ^ (h >> 7)); h = a(h + (h << 3)); h = a(h ^ (h >> 17)); h = a(h + (h << 5))
    return h

def pack(name, src):
    lines = src.split('\n')
    params, textures = [], []
    while lines and lines[0].startswith('// '):
        key, _, val = lines.pop(0)[3:].partition(':')
        if key == 'params': params = [(a, [float(x) for x in b.split(',')]) for a, b in (p.split('=') for p in val.split())]
        if key == 'textures': textures = val.split()
    body = '\n'.join(lines)
    head = '#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n'
    if params: head += 'uniform vec4 ps_uniforms_vec4[%d];\n' % len(params)
    head += ''.join('#define %s ps_uniforms_vec4[%d].%s\n' % (p[0], i, 'xyzw'[:len(p[1])]) for i, p in enumerate(params))
    head += ''.join('uniform sampler2D ps_s%d;\n' % i for i in range(len(textures) + 1))
    head += 'varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n'
    code = (head + body).encode('ascii')
    n = len(params)
    b = struct.pack('<i', 1 if n else 0)
    if n:
        b += st('ps_uniforms_vec4') + struct.pack('<hi', 16 * n, n)
        b += b''.join(struct.pack('<iH', i, 16 * i) for i in range(n))
    b += struct.pack('<i', 1) + struct.pack('<?i', False, len(code)) + code
    b += bytes([len(textures) + 1])
    for i in range(len(textures) + 1):
        b += bytes([0, i, i]) + struct.pack('<?', False) + st('ps_s%d' % i) + bytes([n + i])
    b += bytes([1, 0]) if n else bytes([0])
    b += bytes([0])
    b += struct.pack('<i', n + 1 + len(textures))
    for name_, vals in params:
        b += bytes([0 if len(vals) == 1 else 1, 3]) + st(name_) + st('') + struct.pack('<iBBii', 0, 1, len(vals), 0, 0)
        b += struct.pack('<%df' % len(vals), *vals)
    for t in ['Texture'] + textures:
        b += bytes([3, 7]) + st(t) + st('') + struct.pack('<iBBii', 0, 0, 0, 0, 0)
    b += struct.pack('<i', 1) + st(name) + struct.pack('<ii', 0, 1) + st('P0') + struct.pack('<iii', 0, -1, 0)
    b += struct.pack('<???', False, False, False)
    mgfx = b'MGFX' + bytes([10, 0]) + struct.pack('<i', mg_hash(b)) + b + b'MGFX'
    reader = 'Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework, Version=3.8.3.0, Culture=neutral, PublicKeyToken=null'
    xb = s7(1) + st(reader) + struct.pack('<i', 0) + s7(0) + s7(1) + struct.pack('<i', len(mgfx)) + mgfx
    return b'XNBd' + bytes([5, 0]) + struct.pack('<i', 10 + len(xb)) + xb

here = os.path.dirname(os.path.abspath(__file__))
for f in sorted(glob.glob(os.path.join(here, '*.glsl'))):
    name = os.path.splitext(os.path.basename(f))[0]
    with open(os.path.join(here, name + '.xnb'), 'wb') as o:
        o.write(pack(name, open(f).read()))
